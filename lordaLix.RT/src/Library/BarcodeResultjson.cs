/*
 * Plain data holders for barcode results: Barcodedata wraps a list of BarcodeResultjson entries,
 * each with type, sym and value strings, and the list starts empty.
 */
using System.Collections.Generic;

namespace lordaLix.RT.Library
{
    public class Barcodedata
    {
        public List<BarcodeResultjson> data { get; set; }
        public Barcodedata()
        {
            data = new List<BarcodeResultjson>();
        }
    }

    public class BarcodeResultjson
    {
        public string type { get; set; }
       
        public string sym { get; set; }

        public string value { get; set; }
    }

}
