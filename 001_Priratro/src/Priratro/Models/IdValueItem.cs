/*
 * Generic pair whose primary-constructor arguments seed the Id and Value properties, both of which
 * can be set later.
 */
namespace Priratro.Models;

public class IdValueItem<I, V>(I Id, V Value)
{
    public I Id { get; set; } = Id;
    public V Value { get; set; } = Value;
}
