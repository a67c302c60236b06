// Stand-in for the ValnoDor server: the company's search keys (keyword groups and their keys), the
// value each document has for a key, and the log of the changes made to those values.
namespace ValnoDorServer
{
    public class SearchKeyGroupRow
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public string Name { get; set; }
        public int Seq { get; set; }
    }

    public class SearchKeyDef
    {
        public const int ValueTypeBasic = 0, ValueTypeCombo = 1, ValueTypeRelation = 10;
        public const int DataTypeText = 0, DataTypeNumeric = 1, DataTypeDate = 2;

        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public long GroupId { get; set; }
        public int Seq { get; set; }
        public string Key { get; set; }
        // 0 a typed value, 1 one of the list of values, 10 a document (the value is its file id).
        public int ValueType { get; set; }
        // 0 text, 1 number, 2 date (for a typed value).
        public int DataType { get; set; }
        public string FieldName { get; set; } = "";
        public int FieldLength { get; set; } = 50;
        public bool IsMultiline { get; set; }
        public string Format { get; set; } = "";
        public List<SearchKeyLov> Lov { get; set; } = new();
    }

    // One entry of a key's list of values.
    public class SearchKeyLov
    {
        public long Id { get; set; }
        public string KeyValue { get; set; }
        public int Seq { get; set; }
    }

    public class SearchKeyValue
    {
        public long FileId { get; set; }
        public long SearchKeyId { get; set; }
        public string Value { get; set; } = "";
    }

    // A change of a document's value for a key; Pass is the keywords-matrix pass it was made through ("" otherwise).
    public record SearchKeyChange(long Seq, DateTime Time, long UserId, long FileId, long SearchKeyId, string OldValue, string NewValue, string Pass);

    // What a keywords-matrix pass was issued for: the user, the documents of the matrix, and the
    // change log's length then (changes after it by another pass have overwritten what the user saw).
    public record MatrixPass(long UserId, HashSet<long> FileIds, long LogSeq);

    public partial class ServerState
    {
        public List<SearchKeyGroupRow> SearchKeyGroups { get; set; } = new();
        public List<SearchKeyDef> SearchKeys { get; set; } = new();
        public List<SearchKeyValue> SearchKeyValues { get; set; } = new();
        public List<SearchKeyChange> SearchKeyChanges { get; } = new();
        public Dictionary<string, MatrixPass> MatrixPasses { get; } = new();

        public string SearchValue(long fileId, long searchKeyId) =>
            SearchKeyValues.FirstOrDefault(v => v.FileId == fileId && v.SearchKeyId == searchKeyId)?.Value ?? "";

        // Sets the value and logs the change (an unchanged value is not logged).
        public void SetSearchValue(long userId, long fileId, long searchKeyId, string value, string pass)
        {
            var old = SearchValue(fileId, searchKeyId);
            if (old == value) return;
            SearchKeyValues.RemoveAll(v => v.FileId == fileId && v.SearchKeyId == searchKeyId);
            if (value != "") SearchKeyValues.Add(new SearchKeyValue { FileId = fileId, SearchKeyId = searchKeyId, Value = value });
            SearchKeyChanges.Add(new SearchKeyChange(SearchKeyChanges.Count + 1, DateTime.UtcNow, userId, fileId, searchKeyId, old, value, pass ?? ""));
        }
    }
}
