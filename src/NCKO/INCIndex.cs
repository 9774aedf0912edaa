/*
 * WCF contract the site calls: a DataSet-in, DataSet-out operation and an empty call.
 */
using System.Data;
using System.ServiceModel;

namespace NCKO
{
    [ServiceContract]
    public interface INCIndex
    {
        [OperationContract]
        DataSet GetServiceData(DataSet param);

        [OperationContract]
        void DoNothing();
    }
}
