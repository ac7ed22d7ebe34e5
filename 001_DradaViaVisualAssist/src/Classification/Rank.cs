/*
 * Twelve consecutive integer levels, Rank0 through Rank11, each valued at its own suffix number.
 */
namespace DradaVia.VisualAssist.Classification
{
    internal enum Rank
    {
        Rank0 = 0,
        Rank1 = 1,
        Rank2 = 2,
        Rank3 = 3,
        Rank4 = 4,
        Rank5 = 5,
        Rank6 = 6,
        Rank7 = 7,
        Rank8 = 8,
        Rank9 = 9,
        Rank10 = 10,
        Rank11 = 11,
    }
}
