// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
namespace AutoFilterer.Enums
{
    public enum CombineType
    {
        And,
        Or
    }
}
