namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Направление сортировки событий по времени
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
