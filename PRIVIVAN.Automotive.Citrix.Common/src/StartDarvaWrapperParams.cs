/*
 * A serializable holder for five string settings whose names match the LocalDarvaEditelWrapper
 * constructor arguments; it performs no validation itself.
 */
using System;
namespace PRIVIVAN.Automotive.Citrix.Common
{
    [Serializable]
    public class StartDarvaWrapperParams
    {
        public string EditelFolderPath
        {
            get;
            set;
        }
        public string StationNumber
        {
            get;
            set;
        }
        public string CustomerNumber
        {
            get;
            set;
        }
        public string SuscriptionNumber
        {
            get;
            set;
        }
        public string EditelKey
        {
            get;
            set;
        }
    }
}
