namespace MileZa
{
    /// <summary>
    /// Code/name pair for choice lists; displays the name.
    /// </summary>
    public class KeyValueItem
    {
        public KeyValueItem(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; }

        public string Value { get; }

        public override string ToString() => Value;
    }
}
