/*
 * Plain holder that pairs optional action and last-modified dates with a public data string and a
 * sequence of data sets, with no logic of its own.
 */
using Common.Interfaces.Data;
using System;
using System.Collections.Generic;

namespace SelviTix.Studio.Services
{
    class NoahXMLClass
    {
        public DateTime? ActionDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string PublicData { get; set; }
        public IEnumerable<IDataSet> DataSets { get; set; }
    }
}
