namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Тип сравнения значения поля события с данными фильтра
    /// </summary>
    public enum ArchiveDbDataComparisonTypes
    {
        Bigger,
        BiggerOrEqual,
        Smaller,
        SmallerOrEqual,
        Equal,
        NotEqual,
        Like,
        InRangeInclusive,
        Containing
    }
}
