/*
 * Represents one column value of a list item along with a dirty flag. Setting FieldValue marks the
 * field as updated even when the value is unchanged, and CAML renders the field as a <Field
 * Name="..."> element for the item update batch built by PKSListItem.Update.
 */
using System;
using System.Xml;

namespace MediaEncoderService
{
    public class PKSListItemField
    {
        private string fieldName;
        public string FieldName
        {
            get { return fieldName; }
        }

        private string fieldValue;
        public string FieldValue
        {
            get
            {
                return fieldValue;
            }
            set
            {
                updated = true;
                fieldValue = value;
            }
        }

        private bool updated;
        public bool Updated
        {
            get { return updated; }
            set { updated = value; }
        }

        /// <summary>
        /// Setting InnerText and reading InnerXml escapes the value for XML, so "A &amp; B" becomes
        /// "A &amp;amp; B". The field name is inserted as is.
        /// </summary>
        public String CAML
        {
            get
            {
                XmlDocument doc = new XmlDocument();

                XmlElement element = doc.CreateElement("FieldCAML");
                element.InnerText = FieldValue;

                return string.Format("<Field Name=\"{0}\">{1}</Field>", FieldName, element.InnerXml);
            }
        }

        /// <summary>
        /// The backing field is assigned directly rather than through the property, so values
        /// loaded from the list are not flagged and are not sent back.
        /// </summary>
        public PKSListItemField(string name, string val)
        {
            fieldName = name;
            fieldValue = val;
            updated = false;
        }
    }
}
