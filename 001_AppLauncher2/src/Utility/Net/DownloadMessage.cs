/*
 * A hashtable that carries optional download events under five fixed keys: success, progress
 * percent, cancel, ready to start and download cancelled. Each key has an isHave check, a put and
 * a typed get. Readers test isHave before get, because get unboxes the stored object and fails
 * when the key is absent.
 */
namespace Utility.Net
{
    public class DownloadMessage : System.Collections.Hashtable
    {

        public bool isHaveIsSuccessful()
        {
            return this.ContainsKey("isSuccessful");
        }

        public void putIsSuccessful(bool b)
        {
            // Hashtable.Add throws when the key already exists, so each flag can be put only once
            // per message.
            this.Add("isSuccessful", b);
        }

        public bool getIsSuccessful()
        {
            // The cast throws if the key was never put or holds a value of another type.
            return (bool)this["isSuccessful"];
        }


        public bool isHaveDownloadedPercent()
        {
            return this.ContainsKey("downloadedPercent");
        }

        public void putDownloadedPercent(double percent)
        {
            // Stored as a boxed double; listeners read it as a percent from 0 to 100.
            this.Add("downloadedPercent", percent);
        }

        public double getDownloadedPercent()
        {
            return (double)this["downloadedPercent"];
        }


        public bool isHaveIsCancel()
        {
            return this.ContainsKey("isCancel");
        }

        public void putIsCancel(bool b)
        {
            this.Add("isCancel", b);
        }

        public bool getIsCancel()
        {
            return (bool)this["isCancel"];
        }


        public bool isHaveIsReadyToStart()
        {
            return this.ContainsKey("isReadyToStart");
        }

        public void putIsReadyToStart(bool flag)
        {
            this.Add("isReadyToStart", flag);
        }

        public bool getIsReadyToStart()
        {
            return (bool)this["isReadyToStart"];
        }


        public bool isHaveIsCancelDownload()
        {
            return this.ContainsKey("isCancelDownload");
        }

        public void putIsCancelDownload(bool flag)
        {
            this.Add("isCancelDownload", flag);
        }

        public bool getIsCancelDownload()
        {
            return (bool)this["isCancelDownload"];
        }


    }
}
