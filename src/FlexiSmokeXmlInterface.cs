using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Xml;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace VeltaLix
{
	/// <summary>
	/// Has no fields, so every call builds its own request and XmlDocument and nothing carries over
	/// between calls.
	/// </summary>
	class FlexiSmokeXmlInterface
	{
        private void Log(string message)
        {
            // Prefixes the message with the local time formatted as year-month-day
            // hour:minute:second.
            string logline = string.Format("{0}: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message);
        }

        /// <summary>
        /// Returns the whole response body as text, or an empty string on any failure; callers
        /// treat empty as "no reply".
        /// </summary>
        private string GetHTTPTextFile(string url)
        {
            string retVal = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // A reply whose status is not OK also yields an empty string, so it cannot
                        // be told apart from a network failure.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            retVal = reader.ReadToEnd();
                        }
                        else
                        {
                            retVal = string.Empty;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // HttpWebRequest throws WebException for error status codes as well as for
                // connection problems, so those cases end up here and return the empty string.
                Log(string.Format("GetHTTPTextFile: Url: {0}, Exception: {1}", url, exception.Message));
            }

            return retVal;
        }

        /// <summary>
        /// Awaitable counterpart of GetHTTPTextFile with the same contract: response text on OK,
        /// empty string otherwise, exceptions logged and not rethrown.
        /// </summary>
        private async Task<string> GetHTTPTextFileAsync(string url)
        {
            string retVal = string.Empty;

            try
            {
                var request = WebRequest.Create(url);

                using (var responseTask = request.GetResponseAsync())
                {
                    try
                    {
                        var response = (HttpWebResponse)await responseTask;

                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                retVal = reader.ReadToEnd();
                            }
                            else
                            {
                                retVal = string.Empty;
                            }
                        }
                    }
                    catch (AggregateException aggregateException)
                    {
                        Log(string.Format("GetHTTPTextFileAsync: Url: {0}, Exception: {1}", url, aggregateException.Message)); 
                    }
                }              
            }
            catch (Exception exception)
            {
                Log(string.Format("GetHTTPTextFileAsync: Url: {0}, Exception: {1}", url, exception.Message)); 
            }

            return retVal;
        }


        /// <summary>
        /// Returns the requested attribute as raw text, or null when there is no reply or the XML
        /// lacks a matching parm element or attribute.
        /// </summary>
        public string getParmString(string ip, string parm, bool hex = false)
        {
            string sXml;
            XmlDocument myXmlDocReader = new XmlDocument();
            sXml = GetHTTPTextFile(string.Format("http://{0}/proc/ao/{1}.xml", ip, parm));

            if (!string.IsNullOrEmpty(sXml))
            {
                // Malformed XML makes LoadXml throw XmlException, which this method does not
                // catch.
                myXmlDocReader.LoadXml(sXml);
                XmlElement xmldocroot = myXmlDocReader.DocumentElement;
                if (xmldocroot != null)
                {
                    XmlNodeList xmlparms = xmldocroot.GetElementsByTagName("parm");

                    if (xmlparms.Count > 0)
                    {
                        // Only the first parm element in the reply is examined; any further ones
                        // are ignored.
                        XmlNode xmldocnode = xmlparms.Item(0);
                        if (xmldocnode.Attributes != null)
                        {
                            XmlAttributeCollection xmlacParm = xmldocnode.Attributes;
                            XmlAttribute xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("id");
                            // Only the part from the first '.' onward is compared, so an id of
                            // "1.23" matches a requested parm of "0.23" because both give ".23".
                            if (xmlaParmId != null && (xmlaParmId.Value.Substring(xmlaParmId.Value.IndexOf('.')) == parm.Substring(parm.IndexOf('.'))))
                            {
                                // With hex set, the hexadecimal form of the value is returned as
                                // text instead of the plain "value" attribute.
                                xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem(hex ? "hexvalue" : "value");
                                if (xmlaParmId != null)
                                {
                                    return xmlaParmId.Value;
                                }
                            }
                        }
                    }
                }
                // Reached whenever any structural check above fails, including an id that does not
                // match.
                Log(string.Format("Invalid xml reply from ip address {0}", ip));
            }
            else
            {
                Log(string.Format("No valid reply from ip address {0}", ip));
            }
            return null;
        }

        /// <summary>
        /// Awaitable copy of getParmString with the same URL, checks and null result.
        /// </summary>
        private async Task<string> getParmStringAsync(string ip, string parm, bool hex = false)
        {
            string sXml = await GetHTTPTextFileAsync(string.Format("http://{0}/proc/ao/{1}.xml", ip, parm));

            if (!string.IsNullOrEmpty(sXml))
            {
                XmlDocument myXmlDocReader = new XmlDocument();

                myXmlDocReader.LoadXml(sXml);
                XmlElement xmldocroot = myXmlDocReader.DocumentElement;
                if (xmldocroot != null)
                {
                    XmlNodeList xmlparms = xmldocroot.GetElementsByTagName("parm");

                    if (xmlparms.Count > 0)
                    {
                        XmlNode xmldocnode = xmlparms.Item(0);
                        if (xmldocnode.Attributes != null)
                        {
                            XmlAttributeCollection xmlacParm = xmldocnode.Attributes;
                            XmlAttribute xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("id");
                            if (xmlaParmId != null && (xmlaParmId.Value.Substring(xmlaParmId.Value.IndexOf('.')) == parm.Substring(parm.IndexOf('.'))))
                            {
                                xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem(hex ? "hexvalue" : "value");
                                if (xmlaParmId != null)
                                {
                                    return xmlaParmId.Value;
                                }
                            }
                        }
                    }
                }
                Log(string.Format("Invalid xml reply from ip address {0}", ip));
            }
            else
            {
                Log(string.Format("No valid reply from ip address {0}", ip));
            }
            return null;
        }

        /// <summary>
        /// Reads the hex form of a parameter and stores it in value; on any failure it returns
        /// false and value keeps its previous content.
        /// </summary>
        public bool getParmInt(string ip, string parm, ref int value)
        {
            string strValue = this.getParmString(ip, parm, true); // hex-Value von der JalmeNiaFlexiSmoke abfragen
            if (string.IsNullOrEmpty(strValue))
                return false;

            try
            {
                // The first two characters are dropped before parsing, so a hexvalue of "0x001F"
                // becomes "001F" and converts to 31.
                string strHex = strValue.Remove(0, 2);
                // Convert.ToInt32 with base 16 reads eight digits as a 32-bit two's-complement
                // pattern, so "FFFFFFFF" gives -1; more digits or non-hex characters throw.
                value = Convert.ToInt32(strHex, 16);              // HexWert zu intWert

                return true;
            }
            catch (Exception)
            {
                // Catches a string shorter than two characters, bad hex digits and overflow alike,
                // reporting all of them as false.
                return false;
            }
        }

        /// <summary>
        /// Writes a parameter and reports success only when the device echoes back the same value.
        /// </summary>
        private bool setParmInt(string ip, string parm, int value)
        {
            string sXml;
            XmlDocument myXmlDocReader = new XmlDocument();
            // The value is placed directly in the path, so parm "0.23" with value 5 requests
            // /proc/ao/0.23=5.xml.
            sXml = GetHTTPTextFile(string.Format("http://{0}/proc/ao/{1}={2}.xml", ip, parm, value));

            if (!string.IsNullOrEmpty(sXml))
            {
                myXmlDocReader.LoadXml(sXml);
                XmlElement xmldocroot = myXmlDocReader.DocumentElement;
                if (xmldocroot != null)
                {
                    XmlNodeList xmlparms = xmldocroot.GetElementsByTagName("parm");

                    if (xmlparms.Count > 0)
                    {
                        XmlNode xmldocnode = xmlparms.Item(0);
                        if (xmldocnode.Attributes != null)
                        {
                            XmlAttributeCollection xmlacParm = xmldocnode.Attributes;
                            XmlAttribute xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("id");
                            if (xmlaParmId != null && (xmlaParmId.Value.Substring(xmlaParmId.Value.IndexOf('.')) == parm.Substring(parm.IndexOf('.'))))
                            {
                                // The read-back always uses hexvalue, whatever form the value was
                                // sent in.
                                xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("hexvalue");
                                if (xmlaParmId != null)
                                {
                                    try
                                    {
                                        string sHex = xmlaParmId.Value.Remove(0, 2);
                                        int iResult = Convert.ToInt32(sHex, 16);
                                        // The write counts as successful only if the echoed number
                                        // equals the one sent, e.g. sending 5 and receiving
                                        // "0x0005" gives true.
                                        return (iResult == value);
                                    }
                                    catch (Exception)
                                    {
                                        // An echo that cannot be parsed as hex is reported as a
                                        // failed write, just like a mismatch.
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                Log(string.Format("Invalid xml reply from ip address {0}", ip));
            }
            else
            {
                Log(string.Format("No valid reply from ip address {0}", ip));
            }
            return false;
        }

        /// <summary>
        /// Awaitable copy of setParmInt with the same write URL and read-back comparison.
        /// </summary>
        private async Task<bool> setParmIntAsync(string ip, string parm, int value)
        {
            string sXml = await GetHTTPTextFileAsync(string.Format("http://{0}/proc/ao/{1}={2}.xml", ip, parm, value));

            if (!string.IsNullOrEmpty(sXml))
            {
                XmlDocument myXmlDocReader = new XmlDocument();

                myXmlDocReader.LoadXml(sXml);
                XmlElement xmldocroot = myXmlDocReader.DocumentElement;
                if (xmldocroot != null)
                {
                    XmlNodeList xmlparms = xmldocroot.GetElementsByTagName("parm");

                    if (xmlparms.Count > 0)
                    {
                        XmlNode xmldocnode = xmlparms.Item(0);
                        if (xmldocnode.Attributes != null)
                        {
                            XmlAttributeCollection xmlacParm = xmldocnode.Attributes;
                            XmlAttribute xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("id");
                            if (xmlaParmId != null && (xmlaParmId.Value.Substring(xmlaParmId.Value.IndexOf('.')) == parm.Substring(parm.IndexOf('.'))))
                            {
                                xmlaParmId = (XmlAttribute)xmlacParm.GetNamedItem("hexvalue");
                                if (xmlaParmId != null)
                                {
                                    try
                                    {
                                        string sHex = xmlaParmId.Value.Remove(0, 2);
                                        int iResult = Convert.ToInt32(sHex, 16);
                                        return (iResult == value);
                                    }
                                    catch (Exception)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                Log(string.Format("Invalid xml reply from ip address {0}", ip));
            }
            else
            {
                Log(string.Format("No valid reply from ip address {0}", ip));
            }
            return false;
        }
    }
}
