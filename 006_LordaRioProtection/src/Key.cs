/*
 * Checks a stored license key and its activation response for the current product, and reports the
 * license type and a per-product day table. The constructor loads message strings and resolves the
 * product code, then GetLicenseVersion runs a first key check through CheckKeyBytes and
 * GetSerialKeyInfo. ProductSerialProcessing repeats the key check, then checks the activation.
 * After a success it keeps the result in static fields, so later calls only repeat the expiry
 * notice. CommitActivation checks a key and submits it to the activation service, and
 * SaveActivationInfo writes or clears key, response and owner data in the product XML and the
 * global INI file. Product handles and numeric codes are mapped both ways through the
 * "Options/ProductCodes" resource.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;

using LordaRio.UI.Common;
using LordaRio.ServiceClasses;

namespace LordaRio.Protection
{
	public class Key : IKey 
	{
        /// <summary>
        /// -1 means no license type is known. CheckKeyBytes resets it to -1 and passes the field
        /// itself by ref to the serial checker, so the setter is bypassed. GetLicenseVersion may
        /// then overwrite it with Standart or Demo.
        /// </summary>
        private int _licenseType = -1;
        public int LicenseType
        {
            get { return _licenseType; }
            set
            {
                _licenseType = value;
            }
        }


        /// <summary>
        /// Indexed by product code and rebuilt on every GetSerialKeyInfo call. An entry holds a
        /// handle only where the key's product array is positive; the other entries stay null.
        /// </summary>
        public string[] ProductHandles { get; private set; }
        /// <summary>
        /// Copy of the product array from the latest key check in ProductSerialProcessing or
        /// GetLicenseVersion. CheckProductExpire reads such an array as days left, indexed by
        /// product code.
        /// </summary>
        public int [] ProductDays { get; private set; }        

        /// <summary>
        /// These defaults are replaced from resources by InitializeStrings in the constructor; in
        /// this string {0} is the product name and {1} the days left.
        /// </summary>
        private string _attentionNotify = "Attention! {0} license is about to expire. The product will stop working in {1} day(s). It is recommended to renew the license in advance.";
        private string _invalidKeyError = "The license key is invalid for product {0}";
        private string _expiredKeyError = "The license key has expired";
        private string _commonKeyError = "Invalid license key.";
        private string _invalidKeyIdError = "Could not get ID for current product";

        private void OnActivationLog(string strToLog)
        {
            Log(LogType.Debug, "[Activation]" + strToLog);
        }

        private void Log(LogType type, string message)
        {
            Logger.Log(type, String.Format("[Key]{0}", message));
        }

        /// <summary>
        /// Keeps only the last four characters for logging: "ABCD-1234-WXYZ" gives "****WXYZ",
        /// "abc" gives "****", and null gives "".
        /// </summary>
        private static string MaskSecret(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? "";
            if (value.Length <= 4)
                return "****";
            return "****" + value.Substring(value.Length - 4);
        }

        /// <summary>
        /// Fills the invalid-key message. It is set from ProductManager.ProductName in the
        /// constructor when that name is non-empty, and refreshed in ShowExpirationNotify.
        /// </summary>
        private string _productName = "";

		/// <summary>
		/// Throws InvalidSignException when the current product handle is missing from
		/// ProductCodes. InitializeStrings runs before GetLicenseVersion so that any error text set
		/// during that first key check comes from the resources.
		/// </summary>
		public Key() 
		{
            LicenseType = -1;
            Log(LogType.Debug, "Key Initializing begins...");
            // Captured once here; SaveActivationInfo later stores its ticks as
            // SystemConfigurationMode.
            _sysCfgTime = GetActivationTime();
            InitializeStrings();
            int retVal = ProductStringToCode();
            if (retVal == -1)
            {
                Log(LogType.Error, "Key Initializing Error : Could not get ID for product:" + ProductManager.InternalProductHandle);
                throw new InvalidSignException("The program was unable to load required XML data. \nPlease contact our support team.");
            }

            string productName = ProductManager.ProductName;
            if (!string.IsNullOrEmpty(productName))
                _productName = productName;

            // The return value is ignored; the call matters for the _licenseType and ProductDays
            // it sets.
            GetLicenseVersion();

            // The key is read here only for the masked log line below.
            string sKey = ProductManager.ReadResourceDefault("User/Activation/Key", "");
            string sLicense = "";

            switch (LicenseType)
            {
                case (int)LicenseVersion.Standart:
                    sLicense = "Standart";
                    break;
                case (int)LicenseVersion.Enterprise:
                    sLicense = "Enterprise";
                    break;
                case (int)LicenseVersion.Service:
                    sLicense = "Service";
                    break;
                default:
                    sLicense = "No License";
                    break;
            }

            Log(LogType.Debug, "Key Initializing end. Key:" + MaskSecret(sKey) + " , License: " + sLicense);           
		}

      

        /// <summary>
        /// Always returns true; whatever the resources hold replaces the built-in defaults.
        /// </summary>
        private bool InitializeStrings()
        {
            _attentionNotify = ProductManager.ReadResource ("App/Strings/LicenseManager/Key/AttentionNotify");
            _invalidKeyError = ProductManager.ReadResource ("App/Strings/LicenseManager/Key/InvalidKeyError");
            _expiredKeyError = ProductManager.ReadResource ("App/Strings/LicenseManager/Key/ExpiredKeyError");
            _commonKeyError = ProductManager.ReadResource ("App/Strings/LicenseManager/Key/CommonKeyError");
            _invalidKeyIdError = ProductManager.ReadResource ("App/Strings/LicenseManager/Key/InvalidKeyIDError");

            return true;
        }

        /// <summary>
        /// Set only when ProductSerialProcessing succeeds; while it is true the stored key is not
        /// checked again on this instance.
        /// </summary>
        public bool SerialProcessingWas { get; set; }

        /// <summary>
        /// Static, so every Key instance shares the last product table. The repeat path of
        /// ProductSerialProcessing uses it for the expiry notice.
        /// </summary>
        private static int[] _allProducts = new int[128];

        /// <summary>
        /// Static result of the last full check, returned by later calls once SerialProcessingWas
        /// is true.
        /// </summary>
        private static KeyErrors _nRes;

        /// <summary>
        /// Returns ERROR_OK, KEY_1MINTRIAL when no key or response is stored, a key-check error, or
        /// the activation result. error receives the checker's description only when the key check
        /// fails. dt is passed to the checker as the current time.
        /// </summary>
        public KeyErrors ProductSerialProcessing(DateTime dt, ref string error, bool showNotify)
        {            
            if (!SerialProcessingWas)
            {                
                Log(LogType.Debug, "ProductSerialProcessing...");

                ProductManager.LoadXmlDocuments();              

                string sKey = ProductManager.ReadResourceDefault("User/Activation/Key", "");

                string sResponse = ProductManager.ReadResourceDefault("User/Activation/Activation", "");

                // When server responses are not checked, a non-empty placeholder is used so the
                // key check still runs. CheckActivation then skips the service and reports
                // success.
                if (!ProductManager.CheckActivationServerResponse)
                {
                    sResponse = "No activation";
                }


                // (KeyErrors)(-1) is the same generic failure value that CheckKeyBytes returns.
                KeyErrors nRetVal = (KeyErrors)(-1);

                if (!string.IsNullOrEmpty(sKey) && !string.IsNullOrEmpty(sResponse))
                {
                    string errorDesc = null;
                    int[] allProd = new int[128];
                    nRetVal = CheckKeyBytes(ProductManager.InternalProductHandle, sKey, dt, ref allProd, ref errorDesc);
                    // If the product's own check fails, the "msr" retry replaces nRetVal and may
                    // overwrite errorDesc and allProd.
                    if(nRetVal != KeyErrors.ERROR_OK)
                        nRetVal = CheckKeyBytes("msr", sKey, dt, ref allProd, ref errorDesc);

                    // ProductDays gets a copy of the array, while _allProducts keeps a reference
                    // to allProd itself.
                    ProductDays = new int[allProd.Length];
                    Array.Copy(allProd, ProductDays, allProd.Length);

                    _allProducts = allProd;

                    if (nRetVal == KeyErrors.ERROR_OK)
                    {
                        // CheckActivation returns 0 or 1, and the 1 is carried as the KeyErrors
                        // result, so it fails the ERROR_OK test.
                        nRetVal = (KeyErrors)CheckActivation(sKey, sResponse);
                        if (nRetVal == KeyErrors.ERROR_OK)
                        {
                            CheckProductExpire (ProductManager.InternalProductHandle, allProd, showNotify);
                        }
                    }
                    else
                    {
                        error = errorDesc;
                    }
                }
                else
                {
                    // A missing key or response is not treated as an error; error is left
                    // unchanged.
                    nRetVal = KeyErrors.KEY_1MINTRIAL;
                }

                if (nRetVal == KeyErrors.ERROR_OK)
                {
                    SerialProcessingWas = true;
                }

                // Stored even on failure, but SerialProcessingWas stays false then, so the next
                // call runs the full check again.
                _nRes = nRetVal;

                return nRetVal;
            }
            else
            {
                // Repeat path: only the expiry notice runs, and any exception from it is discarded
                // so the cached result is still returned.
                try
                {
                    if (showNotify)
                    {
                        CheckProductExpire (ProductManager.InternalProductHandle, _allProducts, true);
                    }
                }
                catch (Exception)
                {

                }
            }
            return _nRes;
        }

        /// <summary>
        /// The product's code is used as an index into allProducts, and a value of 1 to 6 counts as
        /// days left. For example, 3 shows a notice with 3 days, while 0 or 7 shows nothing.
        /// Unknown products and a null array are skipped.
        /// </summary>
        public void CheckProductExpire (string product, int [] allProducts, bool showMessageBox)
        {           
            Log(LogType.Debug, "CheckProductExpire...");
            int baseProdID = ProductStringToCode(product);
            if (baseProdID != -1)
            {
                if (allProducts != null)
                {
                    int daysToExpire = allProducts[baseProdID];
                    if (daysToExpire > 0 && daysToExpire < 7)
                    {
                        // ExpirationNotifyShown is set only when showMessageBox is true, so calls
                        // with false can print the notice again.
                        if (!ProductManager.ExpirationNotifyShown)
                        {                            
                            ShowExpirationNotify(daysToExpire, showMessageBox);
                        }
                    }
                }
            }
            Log(LogType.Debug, "CheckProductExpire...end");
        }

        DateTime _sysCfgTime;

        private void ShowExpirationNotify(int daysToExpire, bool showMessageBox)
        {            
            // The product name is read again here because it is used as {0} of the attention text,
            // with daysToExpire as {1}.
            _productName = ProductManager.ProductName;
            string NotifyMessage = String.Format(_attentionNotify, _productName, daysToExpire);

            Console.WriteLine(NotifyMessage);           

            if (showMessageBox)
            {
                ProductManager.ExpirationNotifyShown = true;
            }
        }

	    /// <summary>
	    /// Returns 0 on success, an ErrorCodes value from the activation service, or -1 when the
	    /// key check fails or anything throws; errorDesc holds the reason. A key failure goes
	    /// through the throw in the default case, and the catch turns it into errorDesc and -1.
	    /// </summary>
	    public int CommitActivation(string product, string key, bool bActivate, 
			        DateTime dt,
			        ref byte[] srvResponse, 
			        ref string errorDesc) 
	    {

            try
            {
                Log(LogType.Debug, "Commit activation begin");

   	            // 128 slots are assumed to cover every product code the checker can report.
   	            int[] allProducts = new int[128];
                int res = (int)CheckKeyBytes (product, key, dt, ref allProducts, ref errorDesc);

                // The "msr" retry is made only for "pelnerix" here, unlike ProductSerialProcessing,
                // which retries for any product.
                if (res != (int)LordaRio.UI.Common.KeyErrors.ERROR_OK && (product == "pelnerix"))
                    res = (int)CheckKeyBytes("msr", key, dt, ref allProducts, ref errorDesc);

                Log(LogType.Debug, "Key: " + MaskSecret(key)
                            + "; IsActivation: " + bActivate.ToString(CultureInfo.InvariantCulture)
                            + "; Product: " + ProductManager.InternalProductHandle);

                switch (res)
                {
                    case 0:
                        errorDesc = null;
                        // activation
                        ActivationManager activator = new ActivationManager(new ActivationManager._LogCallback(OnActivationLog));                
                        ErrorCodes errCode = ErrorCodes.ERR_OK;

                        if (ProductManager.CheckActivationServerResponse)
                        {
                            // The buffer size is passed by ref together with srvResponse for the
                            // service to fill.
                            int respBufferSize = 1000;
                            errCode = activator.CommitActivation(key, bActivate, ref srvResponse, ref respBufferSize);
                        }

                        // When server responses are not checked, errCode stays ERR_OK and success
                        // is returned without contacting the service.
                        if ((int)errCode == 0)
                        {
                            Log(LogType.Debug, "Activation success!");

                            return 0;
                        }
                        else
                        {
                            // The service reply is read as ASCII with trailing NULs removed to
                            // form the error text. If srvResponse is null, GetString throws and
                            // the outer catch returns -1.
                            errorDesc = Encoding.ASCII.GetString(srvResponse).TrimEnd("\0".ToCharArray());
                            Log(LogType.Error, "Activation error: " + errorDesc + "; Error code: " + errCode);
		                    return (int)errCode;
                        }

                    default:
                        throw new Exception(errorDesc);
                }
            }
            catch (Exception e)
            {
                errorDesc = e.Message;
                Log(LogType.Error, "Commit activation error :" + e);
                return (-1);
            }
        }

	    //──────────────────────────────────────────────────────────────────────────────────────
	    public KeyErrors CheckKeyBytes(string product, string key, DateTime dtNow,
			                 ref int[] allProducts, ref string errorDesc) 
	    {
            // Returns ERROR_OK, INVALID_KEY, EXPIRED_KEY or the generic -1, and sets errorDesc
            // from the message strings for each failure. allProducts is filled by the serial
            // checker with one entry per product code.
            Log(LogType.Debug, String.Format("CheckKeyBytes...key=[{0}]", MaskSecret(key)));
            KeyErrors nRes = KeyErrors.ERROR_OK;
            try
            {
                // Trailing NULs are trimmed so a key taken from a fixed buffer is checked by its
                // real characters only. A null key throws here, and the catch returns -1.
                key = key.TrimEnd("\0".ToCharArray());
                
                char[] key_bytes = key.ToCharArray();
                
                int nProd = ProductStringToCode(product);
                if (nProd == -1)
                {
                    Log(LogType.Error, "Can't get code for: " + product);
                    throw new InvalidSignException("The program was unable to load required XML data. \nPlease contact our support team.");
                }

                // Reset first so that a failed check does not leave the previous license type
                // behind.
                LicenseType = -1;
                Log(LogType.Debug, "Checking key info... dtNow=" + dtNow.ToString(CultureInfo.InvariantCulture));
                nRes = GetSerialKeyInfo(key_bytes, nProd, dtNow.Ticks, ref _licenseType, ref allProducts);
                // An INVALID_KEY for "pelnerix" repeats the whole check as "msr", and that result is
                // returned.
                if ((product == "pelnerix") && (nRes == LordaRio.UI.Common.KeyErrors.INVALID_KEY))
                {
                    // The recursive "msr" call cannot match "pelnerix", so it recurses at most
                    // once, and its result replaces this one.
                    return CheckKeyBytes("msr", key, dtNow, ref allProducts, ref errorDesc);                 
                }
                string strProd = "";
                // Builds a log list of the codes with non-zero entries, for example "3;17;".
                for (int i = 0; i < allProducts.Length; i++)
                {
                    if (allProducts[i] != 0)
                    {
                        strProd += String.Format("{0};", i);
                    }
                }
                Log(LogType.Debug, String.Format("Products in key: [{0}]", strProd));

                switch (nRes)
                {
                    case KeyErrors.INVALID_KEY:
                        {
                            string error = String.Format(_invalidKeyError, _productName);
                            errorDesc = error;
                            Log(LogType.Error, error);
                        }
                        return KeyErrors.INVALID_KEY;
                    case KeyErrors.EXPIRED_KEY:
                        {
                            errorDesc = _expiredKeyError;
                            Log(LogType.Error, _expiredKeyError);
                        }
                        return KeyErrors.EXPIRED_KEY;
                    // Any result other than the three named cases maps to -1 with the common
                    // message. It is logged only for a non-empty key, so an empty stored key fails
                    // quietly.
                    default:
                        errorDesc = _commonKeyError;
                        if (!string.IsNullOrEmpty (key))
                        {
                           Log(LogType.Error, _commonKeyError);                           
                        }                        
                        return (KeyErrors)(-1);
                    case KeyErrors.ERROR_OK:
                        return KeyErrors.ERROR_OK;
                }


            }
            catch (Exception e)
            {
                errorDesc = e.Message;                
                Log(LogType.Error, "Exception caught. CheckKeyBytes: Product: " + product + " , Key : " + MaskSecret(key) + " , Error: " + nRes.ToString() +" , Message: " + e.Message);
                return (KeyErrors)(-1);
            }
            finally
            {
                // Runs on every return path, including the recursive "msr" call and the exception
                // path.
                Log(LogType.Debug, "CheckKeyBytes...end");
            }
	    }

        #region Activation Methods
        //──────────────────────────────────────────────────────────────────────────────────────
        public string GenerateHID()
        {
            // Starts as null and is filled through the ref argument by the activation manager.
            string sid = null;

            ActivationManager activator = new ActivationManager(new ActivationManager._LogCallback(OnActivationLog));

            activator.GenerateHID(ref sid);

            return sid;
        }

        //──────────────────────────────────────────────────────────────────────────────────────
        public int ProductStringToCode()
        {           
            // Resolves the code of the current product handle.
            return ProductStringToCode(ProductManager.InternalProductHandle);
        }
        //──────────────────────────────────────────────────────────────────────────────────────
        public string ProductCodeToString(int nCode)
        {
            // Parses the ProductCodes fragment under a synthetic root and returns the name of the
            // first element whose <value> equals nCode. For example, <abc><value>5</value></abc>
            // with nCode 5 gives "abc". Returns "" when nothing matches. Unlike the reverse
            // lookup, a parse failure is not caught here.
            string retVal = "";

              string sDoc = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
               
                XmlDocument xmlDoc = new XmlDocument();
                // Wrapping the fragment in one root element lets it hold several top-level product
                // elements.
                XmlNode node = 
                xmlDoc.CreateNode(XmlNodeType.Element, "root", "");
                
                node.InnerXml = sDoc;

                XmlNodeList myNodes = node.ChildNodes;
                
                foreach (XmlNode myNode in myNodes)
                {
                    XmlNode valueNodes = myNode.SelectSingleNode("value");
                    if (valueNodes != null)
                    {
                        string inner = valueNodes.InnerXml;
                        int value = int.Parse(inner);
                        if (value == nCode)
                        {
                            return myNode.Name;
                        }
                    }
                }

             Log(LogType.Error, String.Format("ProductCodeToString: Cant get Handle for {0}", nCode));   
            return retVal;
        }
        //──────────────────────────────────────────────────────────────────────────────────────
        public int ProductStringToOrcmnCode(string sCode)
        {
          
                // Returns the zero-based position of the first child whose name matches sCode,
                // ignoring case and ignoring its <value>. The third child gives 2, for example.
                // Returns -1 when nothing matches or parsing fails.
                try
                {
                    string sDoc = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
                    
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlNode node = 
                    xmlDoc.CreateNode(XmlNodeType.Element, "root", "");
                    
                    node.InnerXml = sDoc;

                    XmlNodeList myNodes = node.ChildNodes;

                    int index = 0;
                    foreach (XmlNode myNode in myNodes)
                    {                        
                        if (string.Compare(myNode.Name, sCode, true) == 0)
                        {
                            return index;
                        }
                        ++index;
                    }
                }
                catch (Exception e)
                {
                    Log(LogType.Error, "GetOrcmnCode FAILED:" + e.Message);
                }
            
            return (-1);
        }

        //──────────────────────────────────────────────────────────────────────────────────────
        public int ProductStringToCode(string sCode)
        {

            // Matches the element name to sCode ignoring case and returns its parsed <value>. A
            // matching element without <value> lets the search go on. -1 means not found or an
            // error, which is logged.
            try
            {
                string sDoc = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
                
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode node = 
                xmlDoc.CreateNode(XmlNodeType.Element, "root", "");
                
                node.InnerXml = sDoc;

                XmlNodeList myNodes = node.ChildNodes;
                
                foreach (XmlNode myNode in myNodes)
                {
                    
                    if (string.Compare(myNode.Name, sCode, true) == 0)
                    {
                        XmlNode valueNodes = myNode.SelectSingleNode("value");
                        if (valueNodes != null)
                        {
                            string inner = valueNodes.InnerXml;
                            int value = int.Parse(inner);
                            return value;

                        }                      
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetBaseCode FAILED:" + ex.Message);
            }
            
            return (-1);
        }

        //──────────────────────────────────────────────────────────────────────────────────────
        public int CheckActivation(string sKey, string sResponse)
        {
            // Returns 0 when the service accepts the response or when server responses are not
            // checked, and 1 otherwise. The response string is sent as ASCII bytes with its byte
            // count.
            Log(LogType.Debug, "Check activation begin. Key: " + MaskSecret(sKey) + " , Code: " + MaskSecret(sResponse));

            ActivationManager activator = new ActivationManager(new ActivationManager._LogCallback(OnActivationLog));

            byte[] response = Encoding.ASCII.GetBytes(sResponse);

            ErrorCodes errCode = ErrorCodes.ERR_OK;
            
            if (ProductManager.CheckActivationServerResponse)
            {
                errCode = activator.CheckActivation(sKey, response, response.Length);
            }

            Log(LogType.Debug, "Check activation end, ErrCode :" + errCode);
            
	        if ((int)errCode == 0)
		        return 0;

	        return 1;
        }
        //──────────────────────────────────────────────────────────────────────────────────────
        private KeyErrors GetSerialKeyInfo(char[] key, int nProd, long currTime, ref int licenseType, ref int[] prodIdArray)
        {
            // Runs the serial checker, which fills licenseType, prodIdArray and the info object.
            // The checker's integer result is cast to KeyErrors; its message and info fields are
            // only logged. The product array is then turned into ProductHandles.
            Log(LogType.Debug, "GetSerialKeyInfo...");
            xSerialChecker oXchecker = new xSerialChecker();
            Log(LogType.Debug, "xSerialChecker starts...");
            FullProductInfo objInfo = new FullProductInfo(1);
            char[] pOutMessage = null;
            int nRes = oXchecker.GetSerialInfo(key, nProd, currTime, ref licenseType, ref prodIdArray,
                                      ref objInfo, ref pOutMessage);
            string m = "";
            if (pOutMessage != null)
            {                
                try
                {                    
                    m = new string(pOutMessage);
                }
                catch
                {
                }
            }
            Log(LogType.Debug, "xSerialChecker ended. Result: " + (LordaRio.UI.Common.KeyErrors)nRes + ". {" + m + "} " + objInfo.nGenID + " " + objInfo.nLicenseID + " " +
                               objInfo.nProductCount + " " + objInfo.nIsValidCheckSumm);

            // Sized to the product array so that indices match product codes.
            ProductHandles = new string[prodIdArray.Length];
            for (int i = 0; i < prodIdArray.Length; ++i)
            {
                if (prodIdArray[i] > 0)
                {
                    string prod = ProductCodeToString(i);
                    ProductHandles[i] = prod;
                }
            }

            Log(LogType.Debug, "GetSerialKeyInfo finished");
            return (KeyErrors)nRes;
        }

        int GetLicenseVersion()
        {
            // When drsp.dll sits in the product folder, the license is Standart and no key check
            // is made, so ProductDays is left as it was.
            if (File.Exists(System.IO.Path.Combine(ProductManager.ProductPath(), "drsp.dll")))
            {
                _licenseType = (int)LicenseVersion.Standart;
                return LicenseType;
            }

            string sKey = ProductManager.ReadResourceDefault("User/Activation/Key", "");

            string errorDesc = "";
            int[] allProd = new int[128];
            DateTime now = DateTime.Now;

            // Checks the stored key at the current local time; the "msr" retry is made only for
            // "pelnerix".
            int nRetVal = (int)CheckKeyBytes(ProductManager.InternalProductHandle, sKey, now, ref allProd, ref errorDesc);
            if (nRetVal != (int)KeyErrors.ERROR_OK && ProductManager.InternalProductHandle == "pelnerix")
                nRetVal = (int)CheckKeyBytes("msr", sKey, now, ref allProd, ref errorDesc);

            ProductDays = new int[allProd.Length];
            Array.Copy(allProd, ProductDays, allProd.Length);
            

            // Demo mode overrides the type after the check, so ProductDays still reflects the key.
            if (ProductManager.IsDemo)
            {
                _licenseType = (int)LicenseVersion.Demo;

                return LicenseType;
            }

            // Only the generic -1 gives -1. INVALID_KEY or EXPIRED_KEY still return LicenseType as
            // left by the checker, which may be -1.
            if (nRetVal != -1)
            {
                return LicenseType;
            }

            return -1;
        }

        /// <summary>
        /// The name of the licence type from the product XML, as "Demo version".
        /// </summary>
        public string GetLicenseString (LicenseVersion license)
        {
            return ProductManager.ReadResourceDefault(string.Format("App/Strings/LicenseManager/Licenses/License[@Type='{0}']", (int)license), "");
        }

        /// <summary>
        /// True when the stored key and its activation pass the check.
        /// </summary>
        public bool AreAllActivated()
        {
            string error = null;
            // Goes through ProductSerialProcessing, so after an earlier success the cached result
            // is returned without a new check, and no expiry notice is shown.
            return ProductSerialProcessing(DateTime.Now, ref error, false) == KeyErrors.ERROR_OK;
        }

        public bool SaveActivationInfo(int [] allProducts, bool bErase, string key, string response, string user, string company)
        {
            // Saves the same key and response under the handle of every product code with a
            // positive entry. Always returns true.
            for (int i = 0; i < allProducts.Length; ++i)
            {
                if (allProducts[i] > 0)
                {
                    string p = ProductCodeToString(i);
                    if (p != null)
                    {
                        SaveActivationInfo(p, bErase, key, response, user, company);
                    }
                }
            }
            
            return true;
        }

	    public bool SaveActivationInfo(string product, bool bErase, string key, string response, string user, string company)
        {
            // Always returns true. With bErase, data is cleared only when the stored key contains
            // key as a substring, so an empty key matches any stored key. Writing nulls removes
            // the INI sections named after the product and after the key.
            IniFile oIni = new IniFile(ProductManager.GlobalIniPath);

            if (bErase)
            {                
                string existingKey = ProductManager.ReadResourceDefault(product, "User/Activation/Key", "");
                if (existingKey.IndexOf(key) != -1)
                {
                    // erasing activation
                    XmlManager.ResourceSet(product, "Activation/Key", "");
                    XmlManager.ResourceSet(product, "Activation/Activation", "");
                    XmlManager.ResourceSet(product, "Activation/Name", "");
                    XmlManager.ResourceSet(product, "Activation/Company", "");                    
                    oIni.IniWriteValue(product, null, null);
                    oIni.IniWriteValue(key, null, null);
                }
            }
            else
            {
                // checking and saving activation
                string response1 = response.Replace("\n", "");
                response1 = response1.Replace("\r", "");

                XmlManager.ResourceSet(product, "Activation/Key", key);
                XmlManager.ResourceSet(product, "Activation/Activation", response1);
                XmlManager.ResourceSet(product, "Activation/Name", user);
                XmlManager.ResourceSet(product, "Activation/Company", company);
                // Stored as decimal ticks, which GetActivationTime parses back with long.Parse.
                string sysConfMode = string.Format("{0}", _sysCfgTime.Ticks);
                XmlManager.ResourceSet(product, "Activation/SystemConfigurationMode", sysConfMode);
                // In the INI file, "Common" holds the mode, the product section holds the key, and
                // the key's section holds the company, name and activation.
                oIni.IniWriteValue("Common", "SystemConfigurationMode", sysConfMode);
                oIni.IniWriteValue(product, "Key", key);
                oIni.IniWriteValue(key, "Company", company);
                oIni.IniWriteValue(key, "Name", user);
                oIni.IniWriteValue(key, "Activation", response1);
            }
            return true;
        }

        public DateTime GetActivationTime()
        {
            // Returns the later of the current time and the stored ticks, so a stored moment ahead
            // of the clock is kept. A non-numeric stored value makes long.Parse throw, and so does
            // the constructor.
            DateTime result = DateTime.Now;
            string sysCfg = ProductManager.ReadResourceDefault("User/Activation/SystemConfigurationMode", "");
            if (!string.IsNullOrEmpty(sysCfg))
            {
                long sysCfgTicks = long.Parse(sysCfg);
                DateTime dtTemp = new DateTime(sysCfgTicks);
                if (dtTemp > result)
                {
                    return dtTemp;
                }
            }
            return result;
        }

#endregion
    }
}
