namespace MileZa
{
    /// <summary>
    /// Par código/nome das listas de escolha; mostra o nome.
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
