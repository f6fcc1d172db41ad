/*
 * Holds global parameters read from the config table keyed "globalparams", which the constructor
 * sets. Each parsed row is a key and a value, and only a row keyed HealTerminalCost has any
 * effect, setting HealTerminalDnaCost.
 */
namespace AlvoRo
{
    public class GlobalParamsManager : Singleton<GlobalParamsManager>, IConfigParser
    {
        #region Implementation of IConfigParser
        public string TableKey { get; set; }
        public int HealTerminalDnaCost { get; private set; }


        public void Clear()
        {
        }    

        public GlobalParamsManager()
        {
            InitTableKey("globalparams");
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        public void ParseLine(string[] parsed, string currentHeader)
        {
            // A row needs at least two fields, or the indexing throws.
            string key = parsed[0];
            string value = parsed[1];
            if (key == "HealTerminalCost")
            {
                HealTerminalDnaCost = 1;
            }            
        }

        #endregion
    }
}
