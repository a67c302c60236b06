/*
 * Holds one chat text template (a key and its text) that is either private or public, with
 * bindable properties for a UI. It is built empty as a private editable template, or from a
 * dictionary row, and is written back with only the fields a save needs. Type and IsPublicType
 * keep each other in step, and TypeDescription follows them with a localized label. Each TextKey
 * change re-runs the format check into IsTextKeyValid.
 */
using System;
using System.Text.RegularExpressions;
using Prism.Mvvm;
using ChatPointX.Helpers;
using i18n = ChatPointX.i18n;

namespace ChatPointX.Models
{
    public class ChatTextTemplate : BindableBase
    {
        private const string TYPE_PRIVATE = "Private";
        private const string TYPE_PUBLIC = "Public";

        public long ID { get; set; }
        public long CompanyID { get; set; }
        public long UserID { get; set; }
        public string UserName { get; set; } = string.Empty;
        public DateTime CreatedDate { get; set; } = DateTime.MinValue;
        public DateTime ModifiedDate { get; set; } = DateTime.MinValue;

        private bool _isPublicType;
        public bool IsPublicType
        {
            get => _isPublicType;
            // SetProperty runs the callback only when the value changes. So setting true sets Type
            // to "Public", whose callback sets IsPublicType true again, and that unchanged set
            // ends the loop.
            set => SetProperty(ref _isPublicType, value, RaiseIsPublicTypeChanged);
        }
        private void RaiseIsPublicTypeChanged()
        {
            Type = IsPublicType ? TYPE_PUBLIC : TYPE_PRIVATE;
            TypeDescription = IsPublicType ? i18n.AppResources.Public : i18n.AppResources.Private;
        }
        private string _type = string.Empty;
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value, RaiseTypeChanged);
        }
        private void RaiseTypeChanged()
        {
            // Any Type other than exactly "Public", including an unknown string from a dictionary,
            // counts as private, but Type keeps that string.
            IsPublicType = Type == TYPE_PUBLIC;
            TypeDescription = IsPublicType ? i18n.AppResources.Public : i18n.AppResources.Private;
        }

        private string _type_desc = string.Empty;
        public string TypeDescription
        {
            get => _type_desc;
            set => SetProperty(ref _type_desc, value);
        }

        private string _text_key = string.Empty;
        public string TextKey
        {
            get => _text_key;
            // IsTextKeyValid starts false and is only recomputed when TextKey actually changes, so
            // a template that keeps the initial empty key stays invalid.
            set => SetProperty(ref _text_key, value, ValidateTextKey);
        }

        private bool _isTextKeyValid;
        public bool IsTextKeyValid
        {
            get => _isTextKeyValid;
            set => SetProperty(ref _isTextKeyValid, value);
        }
        protected virtual void ValidateTextKey()
        {
            if (!ValidateTextKeyFormat())
            {
                IsTextKeyValid = false;
                return;
            }
            IsTextKeyValid = true;
        }

        private string _text_value = string.Empty;
        public string TextValue
        {
            get => _text_value;
            set => SetProperty(ref _text_value, value);
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        public ChatTextTemplate()
        {
            // _type starts empty, so this is a real change that runs RaiseTypeChanged and sets
            // TypeDescription to the private label.
            Type = TYPE_PRIVATE;
            IsEditable = true;
        }

        public ChatTextTemplate(System.Collections.Generic.Dictionary<string, object> d)
        {
            // Every key read by indexer is required and throws if absent. Only "username" is
            // optional.
            ID = Convert.ToInt64(d["id"]);
            CompanyID = Convert.ToInt64(d["company_id"]);
            UserID = Convert.ToInt64(d["user_id"]);
            UserName = d.ContainsKey("username") ? Convert.ToString(d["username"]) : string.Empty;
            CreatedDate = Convert.ToDateTime(d["created_date"]);
            ModifiedDate = Convert.ToDateTime(d["modified_date"]);
            Type = Convert.ToString(d["type"]);
            TextKey = Convert.ToString(d["text_key"]);
            TextValue = Convert.ToString(d["text_value"]);
            // The template is editable only when its owner matches the current user, compared as
            // strings.
            IsEditable = UserID.ToString() == Settings.UserID;
        }

        /// <summary>
        /// Sends only id, type, text_key and text_value, under the same key names the dictionary
        /// constructor reads.
        /// </summary>
        public object PersistentDynamicObject()
        {
            dynamic obj = new System.Dynamic.ExpandoObject();
            obj.id = ID;
            obj.type = Type;
            obj.text_key = TextKey;
            obj.text_value = TextValue;
            return obj;
        }

        private bool ValidateTextKeyFormat()
        {
            // Any letters or numbers, and limited special characters such as .(period), _(underlines). It can't start with _ or . or numbers. Also Can't end with _ or .
            string pattern = @"^(?=.{1,20}$)(?![_.0-9])[a-zA-Z0-9._]+(?<![_.])$";
            // The key must be 1 to 20 letters, digits, '.' or '_'. For example, "order.id" passes,
            // while "_x", "9a" and "a." fail.
            return Regex.IsMatch(TextKey, pattern) ? true : false;
        }
    }
}
