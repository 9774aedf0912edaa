/*
 * Implements the WCF contract by dispatching on the name of the first table in the request
 * DataSet. An "add listing to index" table carries one tab-separated listing line in its first
 * cell. A "search" table carries the search type and the free-text query; an optional second table
 * holds filter key/value rows and a third holds page and perpage. Any exception is reported
 * through StatUtil and returned as an error DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.ServiceModel;

using NCKO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Store;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using System.Net.Security;

namespace NCIndex
{
    public class NCIndex : NCKO.INCIndex
    {
        public System.Data.DataSet GetServiceData(System.Data.DataSet param)
        {
            try
            {
                if (param.Tables.Count == 0) return null;
                switch (param.Tables[0].TableName.ToLower())
                {
                    case "add listing to index":
                        IndexManager.AddOrUpdateItem("listing", param.Tables[0].Rows[0][0].ToString());
                        return StatUtil.OKDataset();
                    case "search":

                        Dictionary<string, string> Filters = new Dictionary<string, string>();
                        string sortby = "";
                        string sortorder = "";
                        // The defaults give the first page of 25. sortby and sortorder stay empty,
                        // so results are ordered by relevance.
                        int page = 1; int perpage = 25;
                        if (param.Tables.Count > 1)
                            foreach (DataRow F in param.Tables[1].Rows)
                                Filters.Add(F[0].ToString(), F[1].ToString());

                        if (param.Tables.Count > 2)
                        {
                            page = int.Parse(param.Tables[2].Rows[0][0].ToString());
                            perpage = int.Parse(param.Tables[2].Rows[0][1].ToString());
                        }

                        return IndexManager.Search(param.Tables[0].Rows[0][0].ToString(),
                            param.Tables[0].Rows[0][1].ToString(),
                            Filters,
                            sortby,
                            sortorder,
                            page,
                            perpage);
                }

            }
            catch (Exception ex)
            {
                StatUtil.HandleException(ex);
                return StatUtil.ErrorDataset(ex);
            }

            // An unrecognized table name returns null.
            return null;
        }

        public void DoNothing()
        {
            //does nothing
        }
    }
}
