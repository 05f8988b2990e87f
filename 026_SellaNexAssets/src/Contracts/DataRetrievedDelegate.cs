/*
 * Callback given to the asynchronous data-source GetData, echoing the query id and start index.
 */
using System.Collections.Generic;

namespace SellaNex.Assets.Contracts
{
    public delegate void DataRetrievedDelegate(long nQueryId, GetDataResults eResult, long nStartIndex, List<IIFWContract> lstContracts);
}
