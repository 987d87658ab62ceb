/*
 * Implements a SOAP client proxy over the .NET XML Web Services client protocol, calling six
 * remote operations at one endpoint URL. The constructor picks that URL once, from application
 * settings or a built-in default. Each operation comes as three methods: a blocking call, and a
 * Begin/End pair that share one IAsyncResult, so each End must get the result that its own Begin
 * returned. Every call packs its arguments, in order, into an object array for Invoke or
 * BeginInvoke, which sends them RPC-style under the given request namespace. The first element of
 * the result array is then cast to the declared return type.
 */
namespace BelbeVo.com.welvotec.www {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="welvotecSoapBinding", Namespace="https://www.welvotec.com/soap/welvotec")]
    public class ServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ServiceService() {
            // AppSettings returns null when the key is absent, so only a missing key falls back to
            // the built-in URL; an empty value is still used as the URL.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["BelbeVo.com.welvotec.www.ServiceService"];
            if ((urlSetting != null)) {
                // The configured value replaces the endpoint for every call made through this
                // instance; Url can still be changed afterwards, before a call.
                this.Url = urlSetting;
            }
            else {
                this.Url = "https://www.welvotec.example/soap/welvotec";
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        [return: System.Xml.Serialization.SoapElementAttribute("registerReturn")]
        public string register(string in0, string in1, string in2, string in3, int in4, bool in5) {
            // Invoke blocks until the reply arrives, and the array order must match the
            // operation's parameter order, because RPC encoding binds the values by position as
            // in0 to in5.
            object[] results = this.Invoke("register", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
            // The reply's return element, named by the return attribute, is the first result; if
            // the server sends a value of another type, this unboxing cast throws
            // InvalidCastException.
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult Beginregister(string in0, string in1, string in2, string in3, int in4, bool in5, System.AsyncCallback callback, object asyncState) {
            // Returns at once; the callback, if given, fires when the reply is in, and asyncState
            // is handed back through the IAsyncResult.
            return this.BeginInvoke("register", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, callback, asyncState);
        }

        /// <remarks/>
        public string Endregister(System.IAsyncResult asyncResult) {
            // Blocks until the call begun by Beginregister has finished; a SOAP fault or transport
            // error from that call is thrown here, not at Begin.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        public void dial(string in0, string in1, string in2) {
            // The operation has no return value, so the result array is dropped; a SOAP fault
            // still surfaces as an exception from Invoke.
            this.Invoke("dial", new object[] {
                        in0,
                        in1,
                        in2});
        }

        /// <remarks/>
        public System.IAsyncResult Begindial(string in0, string in1, string in2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("dial", new object[] {
                        in0,
                        in1,
                        in2}, callback, asyncState);
        }

        /// <remarks/>
        public void Enddial(System.IAsyncResult asyncResult) {
            // Called for its completion and its exceptions only; nothing is returned.
            this.EndInvoke(asyncResult);
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCreditsReturn")]
        public int getCredits(string in0, string in1) {
            // Same pattern as register, with two string arguments and an int result.
            object[] results = this.Invoke("getCredits", new object[] {
                        in0,
                        in1});
            // Unboxing to int throws InvalidCastException if the reply holds another numeric type,
            // such as a long.
            return ((int)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BegingetCredits(string in0, string in1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCredits", new object[] {
                        in0,
                        in1}, callback, asyncState);
        }

        /// <remarks/>
        public int EndgetCredits(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        [return: System.Xml.Serialization.SoapElementAttribute("validateAccountReturn")]
        public bool validateAccount(string in0, string in1) {
            // Sends both strings and reads back a boolean as the first result element.
            object[] results = this.Invoke("validateAccount", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginvalidateAccount(string in0, string in1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("validateAccount", new object[] {
                        in0,
                        in1}, callback, asyncState);
        }

        /// <remarks/>
        public bool EndvalidateAccount(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        [return: System.Xml.Serialization.SoapElementAttribute("getExchangeRateReturn")]
        public double getExchangeRate(string in0, string in1, string in2) {
            // Three string arguments go out; the reply carries a double.
            object[] results = this.Invoke("getExchangeRate", new object[] {
                        in0,
                        in1,
                        in2});
            return ((double)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BegingetExchangeRate(string in0, string in1, string in2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getExchangeRate", new object[] {
                        in0,
                        in1,
                        in2}, callback, asyncState);
        }

        /// <remarks/>
        public double EndgetExchangeRate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((double)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://welvotec.com", ResponseNamespace="https://www.welvotec.com/soap/welvotec" +
            "")]
        public void changeNumber(string in0, string in1, string in2) {
            // Sends three strings and expects nothing back, as with dial.
            this.Invoke("changeNumber", new object[] {
                        in0,
                        in1,
                        in2});
        }

        /// <remarks/>
        public System.IAsyncResult BeginchangeNumber(string in0, string in1, string in2, System.AsyncCallback callback, object asyncState) {
            // The asynchronous form of changeNumber; EndchangeNumber must be handed this
            // IAsyncResult.
            return this.BeginInvoke("changeNumber", new object[] {
                        in0,
                        in1,
                        in2}, callback, asyncState);
        }

        /// <remarks/>
        public void EndchangeNumber(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
}
