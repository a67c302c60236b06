/*
 * Models one search key for data binding: its key text, value, data type, value type and relation
 * details. It is built either empty for a key group or from a dictionary of named fields, and it
 * is turned back into a dynamic payload by PersistentDynamicObject. Setters go through Prism's
 * SetProperty, which runs its callback only when the value actually changes. Those callbacks keep
 * the three value-type flags consistent, keep ValueType in sync, copy date and list selections
 * into Value, and set MarkChanged. Both non-default constructors clear MarkChanged at the end,
 * because their own assignments trip those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    public class SearchKey : BindableBase
    {
        /// <summary>
        /// DataTypeList only offers the first three codes, 0 to 2, so those codes double as
        /// positions in that list.
        /// </summary>
        public const int DataType_Text = 0;
        public const int DataType_Numeric = 1;
        public const int DataType_Date = 2;
        public const int DataType_Email = 3;
        public const int DataType_Tel = 4;
        public const int DataType_Whatsapp = 5;
        public const int DataType_Address = 6;
        public const int DataType_WebAddress = 7;
        public const int ValueType_Basic = 0;
        public const int ValueType_Combo = 1;
        /// <summary>
        /// ValueTypeChanged is the only place that derives ValueType from the flags: relation gives
        /// 10, combo gives 1, anything else gives 0.
        /// </summary>
        public const int ValueType_Relation = 10;
        public long ID { get; set; }
        public long CompanyID { get; set; }
        public int Seq { get; set; }
        public long SearchKeyGroupID { get; set; } = 0;
        public string SearchKeyGroupName { get; set; } = string.Empty;
        string _key = string.Empty;
        public string Key
        {
            get
            {
                return _key;
            }
            set => SetProperty(ref _key, value, ValidateKey);
        }
        bool _isKeyValid = false;
        public bool IsKeyValid
        {
            get => _isKeyValid;
            set => SetProperty(ref _isKeyValid, value);
        }
        protected virtual void ValidateKey()
        {
            if (string.IsNullOrWhiteSpace(Key))
            {
                IsKeyValid = false;
                return;
            }
            IsKeyValid = true;
            MarkChange();
        }
        string _value = string.Empty;
        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value, ValueChanged);
        }
        protected virtual void ValueChanged()
        {
            MarkChange();
        }
        string _date_value = string.Empty;
        public string DateValue
        {
            get => _date_value;
            set => SetProperty(ref _date_value, value, DateValueChanged);
        }
        protected virtual void DateValueChanged()
        {
            // DateValue feeds Value only for date keys. The Value setter then marks the change.
            if (IsDateType)
            {
                Value = DateValue;
            }
        }
        long _relation_folder_id = 0;
        public long RelationFolderID
        {
            get => _relation_folder_id;
            set => SetProperty(ref _relation_folder_id, value);
        }
        string _relation_value = string.Empty;
        public string RelationValue
        {
            get => _relation_value;
            set => SetProperty(ref _relation_value, value);
        }
        string _relation_thumbnail = string.Empty;
        public string RelationThumbnail
        {
            get => _relation_thumbnail;
            set => SetProperty(ref _relation_thumbnail, value);
        }
        public int ValueType { get; set; } = 0;
        public int DataType { get; set; } = 0;
        public string Format { get; set; } = string.Empty;
        public ObservableCollection<KeyValueItem> DataTypeList { get; set; }
        KeyValueItem _dataTypeKeyValueItem;
        public KeyValueItem DataTypeKeyValueItem
        {
            get { return _dataTypeKeyValueItem; }
            set => SetProperty(ref _dataTypeKeyValueItem, value, updateDataType);
        }
        /// <summary>
        /// For a selection of DataTypeList, Key is the code's string, so "2" gives DataType 2. A
        /// null selection leaves DataType as it was.
        /// </summary>
        protected void updateDataType()
        {
            if (DataTypeKeyValueItem != null)
            {
                DataType = Convert.ToInt32(DataTypeKeyValueItem.Key);
            }
        }
        private decimal _fieldLength = 50;
        public decimal FieldLength
        {
            get => _fieldLength;
            set => SetProperty(ref this._fieldLength, value, FieldLengthChanged);
        }
        protected virtual void FieldLengthChanged()
        {
            // This writes the backing field, not the property, so the setter is not entered again.
            // For example, 12.6 is stored as 13.
            this._fieldLength = Math.Round(this._fieldLength, 0);
            MarkChange();
        }
        public bool IsBasic { get; set; } = false;
        public bool IsDateType { get; set; } = false;
        public bool IsNumeric { get; set; } = false;
        public bool IsMathExpression { get; set; } = false;
        public bool IsMathExpressionCalculated { get; set; } = false;
        bool _isMultiline = false;
        public bool IsMultiline
        {
            get => _isMultiline;
            set => SetProperty(ref _isMultiline, value);
        }
        bool _isBasicType = false;
        public bool IsBasicType
        {
            get => _isBasicType;
            set => SetProperty(ref _isBasicType, value, IsBasicTypeChanged);
        }
        bool _isComboType = false;
        public bool IsComboType
        {
            get => _isComboType;
            set => SetProperty(ref _isComboType, value, IsComboTypeChanged);
        }
        bool _isRelationType = false;
        public bool IsRelationType
        {
            get => _isRelationType;
            set => SetProperty(ref _isRelationType, value, IsRelationTypeChanged);
        }
        protected virtual void IsBasicTypeChanged()
        {
            // Setting IsRelationType and then IsComboType to false may run their own handlers in
            // between. Each handler ends by recomputing ValueType.
            if (IsBasicType)
            {
                IsComboType = IsRelationType = false;
            }
            else
            {
                // Basic cannot be simply switched off. If neither combo nor relation is set, this
                // puts IsBasicType back to true, and its handler runs again with the true branch.
                IsBasicType = !IsRelationType && !IsComboType;
            }
            ValueTypeChanged();
        }
        protected virtual void IsComboTypeChanged()
        {
            if (IsComboType)
            {
                IsBasicType = IsRelationType = false;
            }
            else
            {
                // Clearing combo falls back to basic unless relation is set. The relation handler
                // below mirrors this.
                IsBasicType = !IsRelationType;
            }
            ValueTypeChanged();
        }
        protected virtual void IsRelationTypeChanged()
        {
            if (IsRelationType)
            {
                IsBasicType = IsComboType = false;
            }
            else
            {
                IsBasicType = !IsComboType;
            }
            ValueTypeChanged();
        }
        protected virtual void ValueTypeChanged()
        {
            ValueType = IsRelationType ? ValueType_Relation : (IsComboType ? ValueType_Combo : ValueType_Basic);
            // Multiline is kept only for basic keys. Switching to combo or relation clears it, and
            // switching back does not restore it.
            IsMultiline = !IsComboType && !IsRelationType && IsMultiline;
            MarkChange();
        }
        public ObservableCollection<KeyValueItem> ValueList { get; set; }
        KeyValueItem _selected_item;
        public KeyValueItem SelectedItem
        {
            get { return _selected_item; }
            set => SetProperty(ref _selected_item, value, updateSelectedValue);
        }
        /// <summary>
        /// A null selection leaves Value untouched. Otherwise Value takes the item's Value and is
        /// marked changed.
        /// </summary>
        protected void updateSelectedValue()
        {
            if (SelectedItem != null)
            {
                Value = SelectedItem.Value;
            }
        }
        bool _contain_multiple_key_values = false;
        public bool ContainMultipleKeyValues
        {
            get => _contain_multiple_key_values;
            set => SetProperty(ref _contain_multiple_key_values, value);
        }
        public string FieldName { get; set; } = string.Empty;
        public bool MarkChanged { get; set; }

        protected virtual void MarkChange()
        {
            MarkChanged = true;
        }

        public SearchKey()
        {

        }
        /// <summary>
        /// Starts a blank key in the given group with Seq at Int32.MaxValue. Setting IsBasicType to
        /// true runs its handler, which sets ValueType to 0 and marks a change, so MarkChanged is
        /// cleared last.
        /// </summary>
        public SearchKey(long search_key_group_id, string search_key_group_name)
        {
            SearchKeyGroupID = search_key_group_id;
            SearchKeyGroupName = search_key_group_name;
            Seq = Int32.MaxValue;
            InitDataTypeList();
            ValueList = new ObservableCollection<KeyValueItem>();
            IsBasicType = true;
            MarkChanged = false;
        }
        /// <summary>
        /// Reads id, seq, search_key, value_type, data_type, field_name, field_length and
        /// is_multiline unconditionally, so a missing entry throws KeyNotFoundException. The
        /// company, group id, group name and search_key_lov entries are optional.
        /// </summary>
        public SearchKey(Dictionary<string, object> d, string value = "")
        {
            ID = Convert.ToInt64(d["id"]);
            CompanyID = (d.ContainsKey("company_id")) ? Convert.ToInt64(d["company_id"]) : 0;
            SearchKeyGroupID = (d.ContainsKey("search_key_groupid")) ? Convert.ToInt64(d["search_key_groupid"]) : 0;
            SearchKeyGroupName = (d.ContainsKey("searchkey_group")) ? Convert.ToString(d["searchkey_group"]) : string.Empty;
            Seq = Convert.ToInt32(d["seq"]);
            Key = Convert.ToString(d["search_key"]).ToString();
            ValueType = Convert.ToInt32(d["value_type"]);
            DataType = Convert.ToInt32(d["data_type"]);
            // This must follow the DataType assignment so the matching list entry is selected.
            // Codes above 2 select nothing.
            InitDataTypeList();
            FieldName = Convert.ToString(d["field_name"]);
            FieldLength = Convert.ToInt32(d["field_length"]);
            // IsMultiline is set before the type flags, so the combo or relation handler can clear
            // it.
            IsMultiline = Convert.ToBoolean(d["is_multiline"]);
            // These assignments run the flag handlers only where a flag changes. For value_type 1,
            // IsComboType becomes true and ValueType is recomputed as 1.
            IsBasicType = ValueType == ValueType_Basic;
            IsComboType = ValueType == ValueType_Combo;
            IsRelationType = ValueType == ValueType_Relation;
            IsDateType = IsBasicType && DataType == DataType_Date;
            IsNumeric = IsBasicType && DataType == DataType_Numeric;
            IsBasic = !IsDateType && !IsNumeric && !IsComboType && !IsRelationType && !IsMultiline;
            Value = value;
            // For a date key with an empty value, setting DateValue from "" to null runs
            // DateValueChanged, which copies null into Value. The next line puts string.Empty
            // back.
            if (IsDateType)
            {
                if (value == string.Empty)
                {
                    DateValue = null;
                    Value = string.Empty;
                }
                else
                {
                    DateValue = value;
                }
            }
            // Value can only be null here when a null value was passed in for a key that is not a
            // date key. That case is flagged through ContainMultipleKeyValues.
            if (Value == null)
            {
                ContainMultipleKeyValues = true;
            }
            ValueList = new ObservableCollection<KeyValueItem>();
            if (d.ContainsKey("search_key_lov"))
            {
                // Serializing and deserializing normalizes whatever object is stored under
                // search_key_lov into a list of string-keyed dictionaries. Each item must have id
                // and keyvalue entries.
                var list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(d["search_key_lov"]));
                foreach (var item in list)
                {
                    var kvi = new KeyValueItem(item["id"].ToString(), item["keyvalue"].ToString());
                    ValueList.Add(kvi);
                    // If several items share the incoming value, the last one stays selected.
                    if (value == item["keyvalue"].ToString())
                    {
                        SelectedItem = kvi;
                    }
                }
            }
            // The Key, Value, flag and selection assignments above all may set MarkChanged, so a
            // freshly loaded key starts unchanged.
            MarkChanged = false;
        }
        protected void InitDataTypeList()
        {
            DataTypeList = new ObservableCollection<KeyValueItem>
            {
                new KeyValueItem(DataType_Text.ToString(), AppResources.Text),
                new KeyValueItem(DataType_Numeric.ToString(), AppResources.Number),
                new KeyValueItem(DataType_Date.ToString(), AppResources.Date)
            };
            // This guard skips selection for codes past the list, such as DataType_Email (3).
            if (DataTypeList.Count > DataType)
            {
                DataTypeKeyValueItem = DataTypeList[DataType];
            }
        }
        /// <summary>
        /// Selects the first list item whose Value equals the current Value. With no match,
        /// SelectedItem keeps its previous item.
        /// </summary>
        public void SetSelectedItem()
        {
            foreach (var item in ValueList)
            {
                if (item.Value == Value)
                {
                    SelectedItem = item;
                    break;
                }
            }
        }
        public void SetFileRelations(Document d)
        {
            SetFileRelations(d.Name, d.FileType, d.FolderUserID.ToString(), d.PhysicalFileName, d.ParentFolderID);
        }
        public void SetFileRelations(string filename, string filetype, string folder_user_id, string physical_filename, long folder_id)
        {
            // A blank file name leaves the relation fields as they are, and no icon is looked up.
            if (!string.IsNullOrWhiteSpace(filename))
            {
                var icon = Common.GetFileImageSource(filetype, folder_user_id, physical_filename);
                SetRelations(filename, icon, folder_id);
            }
        }
        public void SetRelations(string relation_value, string relation_thumbnail, long relation_folder_id)
        {
            // The values are ignored unless the key is a relation key. UnsetRelations, by
            // contrast, clears the fields for any key.
            if (IsRelationType)
            {
                RelationFolderID = relation_folder_id;
                RelationValue = relation_value;
                RelationThumbnail = relation_thumbnail;
            }
        }
        public void UnsetRelations()
        {
            RelationFolderID = 0;
            RelationValue = string.Empty;
            RelationThumbnail = string.Empty;
        }
        /// <summary>
        /// Validity depends only on the key text. IsKeyValid starts false, so a key never given a
        /// non-blank Key stays invalid.
        /// </summary>
        public bool IsValid()
        {
            return IsKeyValid;
        }
        public dynamic PersistentDynamicObject()
        {
            // The payload carries the definition fields but not ID, Value or relation data. Some
            // names differ from the ones the dictionary constructor reads, such as searchkey
            // versus search_key and companyId versus company_id.
            dynamic payload = new ExpandoObject();
            payload.field_name = FieldName;
            payload.companyId = CompanyID;
            payload.seq = Seq;
            payload.search_key_groupid = SearchKeyGroupID;
            payload.searchkey = Key;
            payload.value_type = ValueType;
            payload.data_type = DataType;
            payload.format = Format;
            payload.field_length = FieldLength;
            payload.is_multiline = IsMultiline;
            return payload;
        }
    }
}
