/*
 * A Hashtable message that carries two optional flags, isStartDownload and isEndDownload, each
 * with a presence test, a setter and a getter. Hashtable.Add throws if a flag is set twice, and a
 * getter on an absent flag fails when it casts null to bool, so call the isHave test first.
 */
using System;
using System.Collections;

namespace appStore.Model
{
    public class AppStoreMessage:Hashtable
    {
        public bool isHaveIsStartDownload(){
            return base.ContainsKey("isStartDownload");
        }

        public void putIsStartDownload(bool b) {
            this.Add("isStartDownload", b);
        }

        public Boolean getIsStartDownload() {
            return (Boolean)this["isStartDownload"];
        }

        public bool isHaveIsEndDownload(){
            return base.ContainsKey("isEndDownload");
        }

        public void putIsEndDownload(bool b) {
            this.Add("isEndDownload", b);
        }

        public Boolean getIsEndDownload() {
            return (Boolean)this["isEndDownload"];
        }
        
    }
}
