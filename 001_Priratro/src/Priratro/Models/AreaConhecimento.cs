/*
 * Gives a single shared list of four integer keys, 1 to 4, each paired with a display label in key
 * order.
 */
namespace Priratro.Models;

public class AreaConhecimento
{
    /// <summary>
    /// Values is a public static field that is not readonly, so it can be replaced or edited from
    /// anywhere.
    /// </summary>
    public static List<KeyValuePair<int, string>> Values = new List<KeyValuePair<int, string>>
    {
        new KeyValuePair<int, string>(1, "Ciências humanas e suas tecnologias"),
        new KeyValuePair<int, string>(2, "Ciências da natureza e suas tecnologias"),
        new KeyValuePair<int, string>(3, "Linguagens, códigos e suas tecnologias"),
        new KeyValuePair<int, string>(4, "Matemática e suas tecnologias"),
    };
}
