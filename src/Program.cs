/*
 * Entry point that hands one IndexManager to the Service Control Manager. ServiceBase.Run blocks
 * while the service runs and calls OnStart and OnStop on it.
 */
using System.ServiceProcess;
using System.ServiceModel;
using System.Net.Security;

using NCIndex;
using NCKO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Store;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.QueryParsers;

using Lucene.Net.Queries.Function;


namespace NCIndex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new IndexManager() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
