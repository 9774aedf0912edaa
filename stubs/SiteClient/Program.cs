// Stand-in for the web site that sends NCIndex its requests over net.tcp.
// The site is not part of this project; this console program only builds the
// DataSets that NCIndex.GetServiceData reads and prints what comes back.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.ServiceModel;
using NCKO;

namespace SiteClient
{
    public static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] == "add" && args.Length < 2) || (args[0] == "search" && args.Length < 3))
            {
                Console.WriteLine("usage: SiteClient.exe ping | add FILE | search TYPE QUERY [name=value ...] [page=N] [perpage=N]");
                return 1;
            }
            INCIndex index = Connect(ConfigurationManager.AppSettings["NCTCPLogicURIBase"]);
            switch (args[0])
            {
                case "ping":
                    index.DoNothing();
                    Console.WriteLine("NCIndex answered DoNothing");
                    break;
                case "add":
                    foreach (string line in System.IO.File.ReadAllLines(args[1]))
                        Print(index.GetServiceData(AddRequest(line)));
                    break;
                case "search":
                    Dictionary<string, string> filters = new Dictionary<string, string>();
                    string page = "1", perpage = "25";
                    for (int i = 3; i < args.Length; i++)
                    {
                        string[] nv = args[i].Split(new char[] { '=' }, 2);
                        if (nv[0] == "page") page = nv[1];
                        else if (nv[0] == "perpage") perpage = nv[1];
                        else filters.Add(nv[0], nv.Length > 1 ? nv[1] : "");
                    }
                    Print(index.GetServiceData(SearchRequest(args[1], args[2], filters, page, perpage)));
                    break;
            }
            return 0;
        }

        public static INCIndex Connect(string address)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            return ChannelFactory<INCIndex>.CreateChannel(binding, new EndpointAddress(address));
        }

        //one line of the listings file format: key TAB value TAB key TAB value ...
        public static DataSet AddRequest(string line)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("add listing to index").Columns.Add("listing");
            ds.Tables[0].Rows.Add(line);
            return ds;
        }

        //table 0: search type and query; table 1: filter name/value rows; table 2: page and perpage
        public static DataSet SearchRequest(string searchtype, string query, Dictionary<string, string> filters, string page, string perpage)
        {
            DataSet ds = new DataSet();
            DataTable search = ds.Tables.Add("search");
            search.Columns.Add("searchtype");
            search.Columns.Add("query");
            search.Rows.Add(searchtype, query);
            DataTable filtertable = ds.Tables.Add("filters");
            filtertable.Columns.Add("name");
            filtertable.Columns.Add("value");
            foreach (KeyValuePair<string, string> f in filters)
                filtertable.Rows.Add(f.Key, f.Value);
            DataTable paging = ds.Tables.Add("paging");
            paging.Columns.Add("page");
            paging.Columns.Add("perpage");
            paging.Rows.Add(page, perpage);
            return ds;
        }

        private static void Print(DataSet reply)
        {
            if (reply == null) Console.WriteLine("no DataSet came back");
            else
            {
                reply.WriteXml(Console.Out);
                Console.WriteLine();
            }
        }
    }
}
