/*
 * Static helpers for a Xamarin.Forms app: null-tolerant reads from XML nodes and elements, string
 * settings kept in the application's Properties dictionary, an XDocument-to-XmlDocument
 * conversion, a character-by-character XOR transform of a string, and form utilities for pickers,
 * grids and parsing text. The methods share no state except Application.Current.Properties, which
 * GetSetting and SetSetting both use, and nearly every reader returns an empty string or a
 * caller-supplied default instead of throwing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace cemetery
{
    /// <summary>
    /// Xml related.
    /// </summary>
    internal static class clsHelper
    {
        #region Xml Helper  Method
        /// <summary>
        /// GetXmlNode XmlNode.
        /// </summary>
        /// <param name="xmlnode">Xmlnode.</param>
        /// <param name="xpath">Xpath.</param>
        /// <returns>returns value. </returns>
        public static string GetXmlNode(System.Xml.XmlNode xmlnode, string xpath)
        {
            string strRet = "";
            // Both a null node and an XPath with no match give "". The XPath is evaluated twice,
            // once to test and once to read the first match's InnerText.
            if (xmlnode != null && xmlnode.SelectSingleNode(xpath) != null)
            {
                strRet = xmlnode.SelectSingleNode(xpath).InnerText;
            }
            return strRet;
        }


        /// <summary>
        /// GetElement the value of the named child element, or "" when it is missing.
        /// </summary>
        /// <param name="xml">Xelement.</param>
        /// <param name="ele">Element.</param>
        /// <returns>returns value.</returns>
        public static string GetElement(XElement xml, string ele)
        {
            string strRet = "";
            try
            {
                // A missing child makes Element return null, so reading Value throws. The empty
                // catch turns that, or a null xml, into "".
                strRet = xml.Element(ele).Value;
            }
            catch (Exception ex)
            {
            }
            return strRet;
        }

        #endregion


        #region Get Set Session
        /// <summary>
        /// GetSetting Gets the setting.
        /// </summary>
        /// <returns>The setting.</returns>
        /// <param name="Key">Key.</param>
        public static string GetSetting(string Key)
        {
            // Passing "" as the default means a missing, empty or whitespace-only setting all come
            // back as "".
            return GetSetting(Key, "");

        }

        /// <summary>
        /// GetSetting get setting.
        /// </summary>
        /// <param name="Key">Key.</param>
        /// <param name="defaultvalue">Defaultvalue.</param>
        /// <returns>returns value.</returns>
        public static string GetSetting(string Key, string defaultvalue)
        {
            try
            {
                string returnValue = "";
                // The indexer throws when Key has never been stored, and that is also the case
                // when Current is null. The catch below turns both into the default.
                if (Xamarin.Forms.Application.Current.Properties[Key] != null)
                {
                    returnValue = Xamarin.Forms.Application.Current.Properties[Key].ToString().Trim();
                }
                // The stored value is trimmed before this check, so "   " counts as empty and
                // gives the default.
                if (returnValue == "")
                {
                    returnValue = defaultvalue;
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                return defaultvalue;
            }



        }


        /// <summary>
        /// SetSetting the setting.
        /// </summary>
        /// <param name="Key">Key.</param>
        /// <param name="Value">Value.</param>
        public static void SetSetting(string Key, string Value)
        {
            // Writes to the same dictionary that GetSetting reads, adding the key or replacing its
            // value. A non-string value stored elsewhere under the key would be read back through
            // ToString.
            Xamarin.Forms.Application.Current.Properties[Key] = Value;
        }

        #endregion

        #region Xml Related Method

        /// <summary>
        /// ConvertToXmlDocument to XMl.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <returns>returns XMl.</returns>
        public static System.Xml.XmlDocument  ConvertToXmlDocument(XDocument input)
        {
            System.Xml.XmlDocument newDoc = new System.Xml.XmlDocument();

            // The XmlDocument is returned inside the using block, so the reader is disposed only
            // after Load has consumed the whole XDocument.
            using (var reader = input.CreateReader())
            {
                newDoc.Load(reader);
                return newDoc;
            }
        }
        #endregion


        #region Password Helper Method

        /// <summary>
        /// PasswordEncrypt the password.
        /// </summary>
        /// <param name="str">String.</param>
        /// <returns>returns Encrypt password.</returns>
        public static string PasswordEncrypt(string str)
        {
            // Null or empty input is returned unchanged.
            if (!string.IsNullOrEmpty(str))
            {
                int n,  z,  m;
                int Key1 = 93 + 54;
                int Key2 = 21;
                n = 1;
                m = str.Length;
                do
                {
                    // On pass n, LeftPart holds the first m-n characters and RightPart the last n.
                    // The character at index m-n is then replaced, so the loop walks from the last
                    // character to the first.
                    string LeftPart = str.Substring(0, m - n);
                    
                    string RightPart = str.Substring(str.Length - n);
                                
                    // Each character is XORed with Key1 and then Key2, which for "ab" changes 'b'
                    // on pass 1 and 'a' on pass 2. The length never changes, and running the
                    // result through the method again restores the input because XOR undoes
                    // itself.
                    z = Convert.ToChar(RightPart.Substring(0, 1)) ^ Key1;
                    z = z ^ Key2;

                    // The expression RightPart.Length - (RightPart.Length - 1) is 1, so this keeps
                    // RightPart minus its first character, which is the part already transformed.
                    str = LeftPart + ((Char)z).ToString() +
                         RightPart.Substring(RightPart.Length - (RightPart.Length - 1));
                    n = n + 1;


                } while (n <= m);

            }//end if

            return str;

        }
        #endregion



        /// <summary>
        /// SetDropDownList the picker.
        /// </summary>
        /// <param name="pck">Pck.</param>
        /// <param name="selected">Selected.</param>
        public static void SetDropDownList(Xamarin.Forms.Picker pck, string selected)
        {
            try
            {
                    // Any exception from assigning the item is discarded, including the one thrown
                    // for a null picker.
                    pck.SelectedItem = selected;
                        
            }
            catch (Exception ex) {

            }
        }

        /// <summary>
        /// GetDropDownList the picker.
        /// </summary>
        /// <param name="pck">Pck.</param>
        /// <returns>returns value.</returns>
        public static string GetDropDownList(Xamarin.Forms.Picker pck)
        {
            return GetDropDownList(pck, "");
        }
        /// <summary>
        /// GetDropDownList the picker.
        /// </summary>
        /// <param name="pck">Pck.</param>
        /// <param name="defaultValue">Default Value.</param>
        /// <returns>returns value.</returns>
        public static string GetDropDownList(Xamarin.Forms.Picker pck,string defaultValue)
        {
            // With nothing selected (SelectedIndex -1) the default is returned; otherwise the
            // item's ToString.
            if (pck.SelectedItem != null)
            {

                return pck.SelectedItem.ToString();
            }
            else {
                return defaultValue; 
            }
        }

        /// <summary>
        /// ClearControls the grid.
        /// </summary>
        /// <param name="grid">Grid.</param>
        public static void ClearControls(Xamarin.Forms.Grid grid)
        {

            // Types are matched exactly, so subclasses of these controls are skipped. Only the
            // grid's direct children are visited, never views inside nested layouts.
            foreach (Xamarin.Forms.View view in grid.Children.Where(x => x.GetType() == typeof(Xamarin.Forms.Picker)))
            {
                Xamarin.Forms.Picker pck = (Xamarin.Forms.Picker)view;
                // An index of -1 clears the selection rather than picking an item.
                pck.SelectedIndex = -1;
            }

            foreach (Xamarin.Forms.View view in grid.Children.Where(x => x.GetType() == typeof(Xamarin.Forms.CheckBox)))
            {
                Xamarin.Forms.CheckBox chk = (Xamarin.Forms.CheckBox)view;
                chk.IsChecked = false;
            }

            foreach (Xamarin.Forms.View view in grid.Children.Where(x => x.GetType() == typeof(Xamarin.Forms.Entry)))
            {
                Xamarin.Forms.Entry etr = (Xamarin.Forms.Entry)view;
                etr.Text = "";
            }
            foreach (Xamarin.Forms.View view in grid.Children.Where(x => x.GetType() == typeof(Xamarin.Forms.Switch)))
            {
                Xamarin.Forms.Switch stch = (Xamarin.Forms.Switch)view;
                stch.IsToggled = false;
            }

        }

        /// <summary>
        /// ResetPicker the picker.
        /// </summary>
        /// <param name="pck">Pck.</param>
        public static void ResetPicker(Xamarin.Forms.Picker pck)
        {
            // Each call adds another handler and none is ever removed, so calling this twice on
            // one picker runs the check twice.
            pck.SelectedIndexChanged +=
                 (sender, e) =>
                 {

                     // Choosing the first item clears the selection. That raises
                     // SelectedIndexChanged again, but with index -1 the test fails, so the
                     // handler does not loop.
                     if (pck.SelectedIndex == 0)
                     {
                         pck.SelectedIndex = -1;
                     }

                 };
        }

        /// <summary>
        /// IsNumeric the string.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <returns>returns True or False.</returns>
        public static bool IsNumeric(this string text)
        {
            double test;
            // Parsing uses the current culture, so whether "1,5" counts as numeric depends on the
            // device locale. Null gives false.
            return double.TryParse(text, out test);
        }


        /// <summary>
        /// ToInteger the string.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="defaultValue">Default Value.</param>
        /// <returns>Returns the parsed integer or the default value.</returns>
        public static int ToInteger(this string text,int defaultValue)
        {
            int test;

            // Non-integer text such as "12a" or "1.5", null, and values beyond the int range all
            // give defaultValue.
            if (!int.TryParse(text,out test)) {
                test = defaultValue;
            }

            return test;
        }


        /// <summary>
        /// IsDate the specified date.
        /// </summary>
        /// <param name="date">Date.</param>
        public static bool IsDate(string date)
        {
            try
            {
                // Parsing follows the current culture. Null or unparseable text throws, and the
                // catch turns that into false.
                DateTime.Parse(date);
                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
