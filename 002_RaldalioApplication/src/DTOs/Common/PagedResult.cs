/*
 * Holds one page of items with the total count, and works out page count and previous and next
 * flags from them.
 */
namespace Raldalio.Application.DTOs.Common;

public class PagedResult<T>
{
    public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();
    public int TotalCount { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int? FirstCount { get; set; }

    /// <summary>
    /// Rounds up so that a partial last page still counts: 45 items at 20 a page gives 2.25, so 3
    /// pages. HasNextPage is true on page 2, since 2 &lt; 3.
    /// </summary>
    public int TotalPages => (int)Math.Ceiling(TotalCount / (double)PageSize);
    public bool HasPreviousPage => Page > 1;
    public bool HasNextPage => Page < TotalPages;

    public PagedResult() { }

    public PagedResult(IReadOnlyList<T> items, int totalCount, int page, int pageSize)
    {
        Items = items;
        TotalCount = totalCount;
        Page = page;
        PageSize = pageSize;
    }

    /// <summary>
    /// With a count of zero TotalPages is 0, so HasNextPage is false and, on page 1,
    /// HasPreviousPage is false.
    /// </summary>
    public static PagedResult<T> Empty(int page = 1, int pageSize = 20)
        => new(Array.Empty<T>(), 0, page, pageSize);
}
