/*
 * Carries one YW_Field row: column name, type, display text, card-save flag, and block and byte
 * positions held as strings.
 */
namespace DaldeLio
{
    public class FieldProp
    {
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public string FieldText { get; set; }
        public bool SaveCard { get; set; }

        public string BlockBegin { get; set; }
        public string BlockNums { get; set; }
        public string ByteBegin { get; set; }
        public string ByteNums { get; set; }
    }
}
