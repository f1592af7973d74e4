/*
 * Holds the seven fields of the outgoing message and serializes them with Newtonsoft.Json. The
 * public field names become the JSON keys unchanged, so renaming a field changes the wire format.
 */
using Newtonsoft.Json;









namespace Universal_cashier_demo.vo.request
{
    public class SendData
    {
        public string data;
        public string customerNumber;
        public string encryptionKey;
        public string signType;
        public string sign;
        public string timestamp;
        public string version;

        public SendData(string data, string customerNumber, string encryptionKey, string signType, string sign, string timestamp, string version)
        {
            this.data = data;
            this.customerNumber = customerNumber;
            this.encryptionKey = encryptionKey;
            this.signType = signType;
            this.sign = sign;
            this.timestamp = timestamp;
            this.version = version;
        }

        public override string ToString()
        {
            // Produces the JSON body that Convert returns for posting.
            return JsonConvert.SerializeObject(this);
        }
    }

}
