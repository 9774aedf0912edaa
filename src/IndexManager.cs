/*
 * Runs a Windows service that hosts a WCF net.tcp endpoint and keeps a Lucene index of listings on
 * disk. OnStart opens the host and then runs InitServer on its own thread. InitServer builds the
 * property-type map and the shared static IndexWriter, then starts a background loop that picks up
 * a tab-separated listings file, turns each line into a document and commits. Single listings sent
 * through AddOrUpdateItem go through the same line parser and writer. Search opens its own reader
 * on the index directory for each call, so it sees only committed changes, and returns one page of
 * hits as a DataSet.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.QueryParsers;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Documents;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using NCKO;
using System.ServiceModel.Channels;

namespace NCIndex
{
    /// <summary>
    /// Holds the service lifecycle. Through static members it also holds the writer, the
    /// property-type map and the indexing and search routines that the WCF service class calls.
    /// </summary>
    public class IndexManager : ServiceBase
    {
        /// <summary>
        /// Static so it stays reachable after OnStart returns.
        /// </summary>
        public static System.ServiceModel.ServiceHost serviceHost;
        public IndexReader reader = null;
        private System.ComponentModel.IContainer components = null;

        public IndexManager()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            EventLog.WriteEntry("Application Error", "Info: NCIndex stating", EventLogEntryType.Information);
            try
            {
                System.ServiceModel.NetTcpBinding nettcpbinding;
                System.Xml.XmlDictionaryReaderQuotas readerquotas;

                // The binding allows one-day send, receive and session inactivity timeouts, and
                // sets the message size and XML reader quotas to int.MaxValue so large DataSets
                // fit in one message. Security mode and transport protection level are both set to
                // none.
                nettcpbinding = new System.ServiceModel.NetTcpBinding();
                nettcpbinding.Security.Mode = System.ServiceModel.SecurityMode.None;
                nettcpbinding.ReceiveTimeout = new System.TimeSpan(1, 0, 0, 0);
                nettcpbinding.SendTimeout = new System.TimeSpan(1, 0, 0, 0);
                if (nettcpbinding.ReliableSession != null) nettcpbinding.ReliableSession.InactivityTimeout = new System.TimeSpan(1, 0, 0, 0);
                nettcpbinding.MaxReceivedMessageSize = int.MaxValue;
                readerquotas = new System.Xml.XmlDictionaryReaderQuotas();
                readerquotas.MaxStringContentLength = int.MaxValue;
                readerquotas.MaxDepth = int.MaxValue;
                readerquotas.MaxBytesPerRead = int.MaxValue;
                readerquotas.MaxNameTableCharCount = int.MaxValue;
                readerquotas.MaxArrayLength = int.MaxValue;
                nettcpbinding.ReaderQuotas = readerquotas;
                nettcpbinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;

                // Requests are served by the NCIndex class. The endpoint address comes from the
                // NCTCPLogicURIBase app setting.
                serviceHost = new ServiceHost(typeof(NCIndex));
                serviceHost.AddServiceEndpoint(typeof(NCKO.INCIndex), nettcpbinding,
                    ConfigurationManager.AppSettings["NCTCPLogicURIBase"]);
                serviceHost.Open();

                // Index setup runs on its own thread, so OnStart returns without waiting for the
                // index directory and writer to open.
                Thread initThread = new Thread(InitServer);
                initThread.Start();
            }
            catch (CommunicationException eC)
            {
                // Only CommunicationException is caught here: it is logged with its stack trace
                // and the host is aborted. Other exceptions leave OnStart.
                EventLog.WriteEntry("Application Error",
                        "ObdeRen abort. error: " + eC.Message +
                        "\r\n" + eC.StackTrace, EventLogEntryType.Error);

                serviceHost.Abort();
            }
        }

        #region Indexing
        
        //map property type -> listing_type query
        private static Dictionary<string, string> PropertyTypes = new Dictionary<string, string>();

        //the index
        public static System.IO.DirectoryInfo INDEX_DIR = new System.IO.DirectoryInfo(Properties.Settings.Default.INDEX_DIR); 
        static Directory fdirectory = null;

        /// <summary>
        /// The one writer shared by the background loop and AddOrUpdateItem. Every addition goes
        /// through it and becomes searchable only after Commit.
        /// </summary>
        public static IndexWriter writer = null;
        
        /// <summary>
        /// Must run once before any indexing. It fills PropertyTypes, which Search uses to expand
        /// listing_type filters, and it creates the writer that the worker started at its end
        /// relies on. Dictionary.Add throws if a key is added a second time.
        /// </summary>
        private void InitServer()
        {
            PropertyTypes.Add("Single-Family", "\"Single Family\"");
            // Each value is query syntax for the listing_type field: quoted phrases joined by OR.
            // A Residential filter, for example, matches any of four listing types.
            PropertyTypes.Add("Residential", "\"Single Family\" OR \"Condo\" OR \"Town Houses\" OR \"Mobile Homes\"");
            PropertyTypes.Add("Investment", "\"Multi-Unit\" OR \"Apartment\"");
            PropertyTypes.Add("Land", "\"Land\" OR \"Farm\"");
            PropertyTypes.Add("Recreational", "\"Recreational\" OR \"Fractional Interest\"");
            PropertyTypes.Add("Fractional-Interest", "\"Fractional Interest\"");

            EventLog.WriteEntry("Application Error",
                        "Info: NCIndex stated", EventLogEntryType.Information);

            Directory fsdir = FSDirectory.Open(INDEX_DIR);
            EventLog.WriteEntry("Application Error",
                       "Info: NCIndex fsdir opened", EventLogEntryType.Information);

            EventLog.WriteEntry("Application Error",
                       "Info: NCIndex memory dir loaded", EventLogEntryType.Information);

            // The default open mode creates the index or appends to the existing one. Text is
            // analyzed with StandardAnalyzer, the same analyzer Search uses to parse queries.
            writer = new IndexWriter(fsdir,
                    new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48)));

            EventLog.WriteEntry("Application Error",
                       "Info: NCIndex writer initiated", EventLogEntryType.Information);

            // The worker starts last, after the writer exists, because every file it processes is
            // written through that writer.
            backgroundWorker1.RunWorkerAsync();
        }

        protected override void OnStop()
        {
            if (reader != null) reader.Dispose();
            if (writer != null) writer.Dispose();
            if (fdirectory != null) fdirectory.Dispose();
        }

        /// <summary>
        /// Polls the incoming listings file forever, about once a second. The file is first renamed
        /// with _ongoing before ".txt" (listings.txt becomes listings_ongoing.txt), so a new file
        /// can be dropped under the original name while this one is read.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (System.IO.File.Exists(Properties.Settings.Default.Incomming_Listings))
                    {
                        string tmpFilename = Properties.Settings.Default.Incomming_Listings.Replace(".txt", "_ongoing.txt");
                        System.IO.File.Move(Properties.Settings.Default.Incomming_Listings, tmpFilename);
                        try
                        {
                            // On success the renamed file is deleted. If any line fails, the file
                            // is moved aside under an _ongoing_error_ name with a time stamp, so
                            // it is not picked up again. Lines added before the failure stay
                            // uncommitted in the writer until the next commit.
                            ProccessListingsFile(tmpFilename);
                            System.IO.File.Delete(tmpFilename);
                        }
                        catch (Exception ex2) {
                            LogToEventLog(ex2, EventLogEntryType.Error);
                            System.IO.File.Move(tmpFilename, Properties.Settings.Default.Incomming_Listings.Replace(".txt", "_ongoing_error_" + DateTime.Now.ToString("MM_HH_mm_ss") + ".txt"));
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the per-file handling, such as the first rename, are logged
                    // and retried after a pause.
                    LogToEventLog(ex, EventLogEntryType.Error);
                    Thread.Sleep(1000);
                }
                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Reads the whole file into memory, indexes every line and commits once at the end, so the
        /// file's listings become searchable together.
        /// </summary>
        private static void ProccessListingsFile(string filename)
        {
            string[] lines = System.IO.File.ReadAllLines(filename);
            foreach (string line in lines)
            {
                ProccessListingLine(line);
            }
            writer.Commit();
        }

        // process row , add to index
        private static void ProccessListingLine(string l)
        {
            // Keys and values alternate, separated by tabs. With an odd number of elements the
            // last one is ignored, and pairs with an empty key or value are skipped. For example,
            // "SqFt\t1200\tType\tCondo" gives square_feet=1200 and listing_type=Condo.
            Dictionary<string, string> Listing = new Dictionary<string, string>();
            string[] elements = l.Split('\t');
            string key, value;
            for (int x = 0; x < elements.Length - 1; x += 2)
            {
                key = elements[x].ToLower();
                value = elements[x + 1];
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    // Keys are lower-cased and renamed to the field names used at search time. Any
                    // key starting with sq or mls is collapsed into one name, so two such keys on
                    // one line, or any repeated key, make Listing.Add throw and fail the line.
                    if (key.StartsWith("sq")) key = "square_feet";
                    if (key.StartsWith("mls")) key = "mls_id";                    
                    if (key == "region") key = "subdivision";
                    if (key == "yearbuilt") key = "year_built";
                    if (key == "type") key = "listing_type";
                    // A locality value is stored twice, as state and as abbreviated.
                    if (key == "locality") 
                    {
                        key = "state";
                        Listing.Add("abbreviated", value);
                    }
                    Listing.Add(key, value);

                }
            }            

            AddRegionIDs(Listing);

            string address = ((Listing.ContainsKey("address")) ? Listing["address"] : "-") + "\t" +
                        ((Listing.ContainsKey("locality")) ? Listing["locality"] : "-") + "\t" +
                        ((Listing.ContainsKey("beds")) ? Listing["beds"] : "-") + "\t" +
                        ((Listing.ContainsKey("baths")) ? Listing["baths"] : "-");

            Document doc = new Document();

            float num;
            string content = "", regionids = "", regiontext="";
            // Each pair can add to content, regionids and regiontext, and it becomes exactly one
            // stored field through the if/else chain below.
            foreach (KeyValuePair<string, string> item in Listing)
            {

                value = item.Value;
                key = item.Key.ToLower();

                // Only non-numeric values go into content. After $, dots, commas and spaces are
                // removed, "$1,250.00" becomes "125000" and is left out, while "Main St" is kept.
                if (value != null && !float.TryParse(value.Replace("$", "").Replace(".", "").Replace(",", "").Replace(" ", ""), out num))
                {
                    content += value + ". ";
                }

                // Nonzero region_ values are collected as space-separated tokens for the regionids
                // field.
                if (key.ToLower().StartsWith("region_"))
                {
                    if (value != null && value != "" && value != "0")
                        regionids += value + " ";
                }
                // Location-like values are joined into regiontext, which Search matches with a
                // loose phrase query.
                if (key == "address" || key == "address_normalized" || key == "state" || key == "abbreviated" || key == "city" || key == "neighborhood" || key == "zip" || key == "mls_id" ||
                    key == "county" || key == "subdivision" || key == "neighborhood" || key == "school_district" || key == "area")
                {
                    regiontext += value + " ";
                }


                // Fields compared numerically at search time are stored as SingleField, so
                // NumericRangeQuery and SINGLE sorts work on them. mls_id is left out because it
                // is matched as text. Values that don't parse as float are indexed as 0.
                if (key != "mls_id" && (key.EndsWith("_id") ||
                    key == "beds" || key == "baths" || key == "price" ||
                    key == "square_feet" || key == "year_built"))
                {
                    float parsedval = 0;
                    if (!float.TryParse(value, out parsedval)) parsedval = 0;
                    SingleField f = new SingleField(key, parsedval, Lucene.Net.Documents.Field.Store.YES);
                    doc.Add(f);
                }
                else
                    if (key == "updated")
                    {
                        DateTime dt;
                        // Unparseable dates fall back to DateTime(0). DateTools writes the value
                        // at hour resolution as a digit string that sorts in time order.
                        if (!DateTime.TryParse(value, out dt)) dt = new DateTime(0);
                        value = DateTools.DateToString(dt, DateResolution.HOUR);
                        doc.Add(new Lucene.Net.Documents.Field(key, value, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS));
                    }
                    else
                        if (key == "active" || key == "listing_type" || key == "mls_id")
                            doc.Add(new Lucene.Net.Documents.Field(key, value, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS));
                        else
                            doc.Add(new Lucene.Net.Documents.Field(key, value, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NO));

            }

            // An empty region list is indexed as the token 0, so the regionids field is never
            // empty.
            if (regionids == "") regionids = "0";

            
            // content, regionids and regiontext are indexed but not stored, so they never appear
            // in Search's fields output.
            doc.Add(new Lucene.Net.Documents.Field("content", content,
                Lucene.Net.Documents.Field.Store.NO, Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS));

            doc.Add(new Lucene.Net.Documents.Field("regionids", regionids,
                Lucene.Net.Documents.Field.Store.NO, Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS));

            doc.Add(new Lucene.Net.Documents.Field("regiontext", regiontext,
                Lucene.Net.Documents.Field.Store.NO, Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS));

            // Appends the document to the writer. It becomes searchable only after the caller
            // commits.
            writer.AddDocument(doc);

        }

        private static void AddRegionIDs(Dictionary<string, string> Listing)
        {
        }

        #endregion

        private static void LogToEventLog(Exception ex, EventLogEntryType et)
        {
            EventLog.WriteEntry("Application Error",
                            ex.Message + "\r\n" + ex.StackTrace, et);
        }

        /// <summary>
        /// Indexes one tab-separated listing line and commits at once. Item types other than
        /// listing only trigger the commit.
        /// </summary>
        public static DataSet AddOrUpdateItem(string itemtype, string itemfields)
        {
            switch (itemtype.ToLower())
            {
                case "listing": ProccessListingLine(itemfields); break;
            }
            writer.Commit();
            return StatUtil.OKDataset();
        }

        /// <summary>
        /// Builds one BooleanQuery in which each filter is a MUST clause and the free text a SHOULD
        /// clause. It collects ten times the hits needed up to the requested page and returns one
        /// page as a table named results. Office and agent searches return null without opening an
        /// index.
        /// </summary>
        internal static DataSet Search(string searchtype, string plainquery, Dictionary<string, string> Filters, string sortby, string sortorder, int page, int perpage)
        {
            DirectoryReader reader = null;
            switch (searchtype)
            {
                case "office": break;
                case "agent": break;
                // A new reader per call sees the last commit. The finally block disposes both the
                // reader and its directory.
                default: reader = DirectoryReader.Open(FSDirectory.Open(INDEX_DIR)); break;
            }
            if (reader == null) return null;
            try
            {

                string privacy = "1";
                IndexSearcher searcher = new IndexSearcher(reader);
                searcher.Similarity = new Similarity();
                Analyzer analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);

                QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, "content", analyzer);
                Query q = null;
                BooleanQuery bq = new BooleanQuery(); //list of all needed conditions

                string conditions = "";
                bool regionidexists = false;
                string regionid = "";
                List<string> done = new List<string>();
                foreach (string key in Filters.Keys)
                {
                    string k = key.ToLower();

                    string val = Filters[key].Trim();

                    // Empty and "any" values mean no constraint. Paging and request keys are
                    // skipped as well.
                    if (string.IsNullOrEmpty(val) || val.ToLower() == "any") continue;

                    if (k == "page" || k == "mapstate" || k == "perpage" || k == "searchtype" || k == "q" || k == "ts" || val == "" || val.ToLower() == "any") continue;

                    //everything but ids, sort type, page number, etc
                    if (k != "cb" && k != "sort" && k != "q" && k != "ts" && val != "" && val.ToLower() != "any")
                    {
                        if (k == "regionid")
                        {
                            regionidexists = true;

                            // A region id such as "state_123" is cut to the part after the first
                            // underscore, "123", which must appear among the listing's regionids
                            // tokens.
                            if (val.Contains("_")) val = val.Split('_')[1];
                            regionid = val;
                            conditions += "<br/>regionid:" + val + " (must)";

                            QueryParser parser2 = new QueryParser(LuceneVersion.LUCENE_48, "regionids", analyzer);
                            Query q2 = parser2.Parse(val);
                            bq.Add(q2, Occur.MUST);
                        }
                        else
                        {
                            if (k == "regiontext")
                            {
                                // Commas are dropped and the text is escaped into one phrase with
                                // slop 999. All its words must then occur in regiontext, but they
                                // may be far apart and reordered.
                                val = "\"" + QueryParser.Escape(val.Replace(",", "")) + "\"~999";
                                conditions += "<br/>regiontext:" + val + " (must)";

                                QueryParser parser2 = new QueryParser(LuceneVersion.LUCENE_48, "regiontext", analyzer);
                                Query q2 = parser2.Parse(val);
                                bq.Add(q2, Occur.MUST);

                            }
                            else
                            {


                                if (k == "listing_type")
                                {
                                    // Type filters apply only to property searches. A known type
                                    // name is replaced by its OR expression from PropertyTypes;
                                    // any other value is parsed as given.
                                    if (searchtype != "property") continue;
                                    if (PropertyTypes.ContainsKey(val))
                                        val = PropertyTypes[val];

                                    conditions += "<br/>listing_type:" + val + " (must)";

                                    QueryParser parser2 = new QueryParser(LuceneVersion.LUCENE_48, "listing_type", analyzer);
                                    Query q2 = parser2.Parse(val);
                                    bq.Add(q2, Occur.MUST);

                                }
                                else
                                {

                                    if (k.StartsWith("from_") || k.StartsWith("to_"))
                                    {
                                        // from_X and to_X form one range on field X, handled once
                                        // through the done list whichever key comes first. A
                                        // missing or "any" bound becomes 0 or 9999999999999, so
                                        // from_price=100000 alone gives an inclusive float range
                                        // from 100000 to about 1e13.
                                        string fieldname = k.Substring(k.IndexOf('_') + 1); //beds,baths,price..
                                        if (done.Contains(fieldname)) continue;
                                        done.Add(fieldname);
                                        string From = Filters.ContainsKey("from_" + fieldname) ? Filters["from_" + fieldname] : "";
                                        string To = Filters.ContainsKey("to_" + fieldname) ? Filters["to_" + fieldname] : "";

                                        if ((string.IsNullOrEmpty(From) || From.ToLower() == "any") && (string.IsNullOrEmpty(To) || To.ToLower() == "any")) continue;
                                        if (string.IsNullOrEmpty(From) || From.ToLower() == "any") From = "0";
                                        if (string.IsNullOrEmpty(To) || To.ToLower() == "any") To = "9999999999999";

                                        float from = 0, to = 0;
                                        if (!float.TryParse(From, out from)) from = 0;
                                        // Unparseable bounds fall back to 0 and 1e13.
                                        if (!float.TryParse(To, out to)) to = 10000000000000;//max

                                        conditions += "<br/>" + k + ":{" + From + " TO " + To + "} (must)";
                                        Lucene.Net.Search.Query r = NumericRangeQuery.NewSingleRange(fieldname, from, to, true, true);
                                        bq.Add(r, Occur.MUST);
                                    }
                                    else
                                    {
                                        // active is filtered only in property searches.
                                        if ((searchtype != "property" && key == "active")) continue;

                                        //everything else, add query
                                        QueryParser parser2 = new QueryParser(LuceneVersion.LUCENE_48, key, analyzer);
                                        // Any other filter must match its value as an exact
                                        // escaped phrase. The field is named by the key as sent,
                                        // not the lower-cased form.
                                        Query q2 = parser2.Parse("\"" + QueryParser.Escape(val) + "\"");
                                        bq.Add(q2, Occur.MUST);

                                        conditions += "<br/>" + key + ":\"" + val + "\" (must)";

                                    }
                                }
                            }
                        }
                    }
                }


                // Free text is parsed against content. With MinimumNumberShouldMatch set to 1 it
                // must match on top of every MUST filter, and it drives relevance.
                if (plainquery.Trim() != "")
                {
                    q = parser.Parse(plainquery);
                    bq.Add(q, Occur.SHOULD);
                    bq.MinimumNumberShouldMatch = 1;
                }


                DataSet retvalue = new DataSet();

                DateTime start = DateTime.Now;
                int start_index = 0;
                int to_index = 10;



                // For example, page 2 with 25 per page collects 500 hits. Results over 10000, or
                // negative after overflow, are clamped to 10000.
                int toshow = page * perpage * 10;
                if (toshow > 10000 || toshow < 0) toshow = 10000;//if page is not valid
                ITopDocsCollector result = null;
                // Relevance order uses scores. Any other sortby names a SingleField sorted as
                // float, descending when sortorder is "_desc"; the field collector does not track
                // scores.
                if (string.IsNullOrEmpty(sortby) || sortby == "relevancy")
                {
                    result = TopScoreDocCollector.Create(toshow, true);
                }
                else
                {
                    Sort sort = new Sort(
                        new SortField(sortby.ToLower(), SortFieldType.SINGLE, sortorder.ToLower() == "_desc")
                        );
                    result = TopFieldCollector.Create(sort, toshow, false, false, false, false);

                }

                searcher.Search(bq, result);

                ScoreDoc[] hits = result.GetTopDocs().ScoreDocs;
                int count = result.TotalHits;

                // A page past the last hit falls back to the final perpage hits. With 30 hits, 25
                // per page and page 3, the start of 50 becomes 5, and rows 5 to 29 are returned.
                start_index = (page - 1) * perpage;
                if (start_index >= hits.Length) start_index = Math.Max(hits.Length - perpage, 0);
                to_index = start_index + perpage;


                // Each row holds the hit's position, its score and its stored fields as
                // comma-separated "name":"value" pairs with no enclosing braces.
                DataTable resulttable = new DataTable();
                resulttable.TableName = "results";
                retvalue.Tables.Add(resulttable);
                resulttable.Columns.Add("index");
                resulttable.Columns.Add("relevancy");
                resulttable.Columns.Add("fields");

                for (int i = start_index; i < hits.Length && i < to_index; i++)
                {
                    DataRow newrow = resulttable.NewRow();
                    resulttable.Rows.Add(newrow);

                    int docId = hits[i].Doc;
                    Document d = searcher.Doc(docId);

                    IList<IIndexableField> fields = d.Fields;

                    newrow["index"] = i;
                    newrow["relevancy"] = hits[i].Score;
                    StringBuilder sb = new StringBuilder();

                    for (int j = 0; j < fields.Count; j++)
                    {

                        IIndexableField f = fields[j];

                        sb.Append("\"");
                        sb.Append(f.Name);
                        sb.Append("\":\"");
                        // price goes through double parsing, so an unparseable price becomes 0.
                        // Other values have backslashes and double quotes escaped, single quotes
                        // turned into &quot; and line breaks into <br/>.
                        if (f.Name == "price")
                        {
                            double num = 0;
                            Double.TryParse(f.GetStringValue(), out num);
                            sb.Append(num);
                        }
                        else
                            sb.Append(f.GetStringValue().Replace("\\", "\\\\").Replace("\"", "\\\"")
                                                       .Replace("'", "&quot;")
                                                       .Replace("\r\n", "<br/>")
                                                        .Replace("\\r\\n", "<br/>")
                                                       .Replace("\n", "<br/>")
                                                       .Replace("\r", "<br/>"));

                        sb.Append("\"");
                        if (j != fields.Count - 1) sb.Append(",");
                    }

                    newrow["fields"] = sb.ToString();

                }

                return retvalue;
            }
            finally
            {
                // Disposing the reader does not close its directory, so the FSDirectory opened
                // above is disposed separately.
                reader.Dispose();
                reader.Directory.Dispose();
            }
        }

        #region windows service stuff

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs from the constructor, so the worker is wired to the polling loop before OnStart and
        /// InitServer start it.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // IndexManager
            // 
            this.ServiceName = "NCIndex";
        }

        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        #endregion
    }

    /// <summary>
    /// Caps term frequency at 1. The default gives sqrt(freq), so a word appearing four times would
    /// weigh 2; here it weighs 1, and repeats don't raise a listing's score. Search sets this on
    /// its searcher.
    /// </summary>
    public class Similarity : Lucene.Net.Search.Similarities.DefaultSimilarity
    {
        public override float Tf(float freq)
        {
            return Math.Min(base.Tf(freq), 1);
        }
    }

}
