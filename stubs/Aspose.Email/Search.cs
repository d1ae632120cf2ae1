// Stand-in for Aspose.Email's mail query types (MailQuery, the date fields of ImapQueryBuilder): they build a MailKit SearchQuery.
using MailKit.Search;

namespace Aspose.Email.Tools.Search;

public class MailQuery
{
    internal MailQuery(SearchQuery query) => Query = query;

    internal SearchQuery Query { get; }
}

public class DateComparisonField
{
    private readonly Func<DateTime, SearchQuery> since;
    private readonly Func<DateTime, SearchQuery> before;
    private readonly List<SearchQuery> terms;

    internal DateComparisonField(List<SearchQuery> terms, Func<DateTime, SearchQuery> since, Func<DateTime, SearchQuery> before)
    {
        this.terms = terms;
        this.since = since;
        this.before = before;
    }

    // On or after the date's day.
    public void Since(DateTime date) => terms.Add(since(date));

    // Before the date's day.
    public void Before(DateTime date) => terms.Add(before(date));
}
