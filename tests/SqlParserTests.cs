using System.Linq;
using TinyPG.Sql;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The parser of the WHERE condition of the SQL search (TinyPG.Sql) and what the search makes of its tree.
    /// </summary>
    public class SqlParserTests
    {
        [Fact]
        public void ValidConditionsParseAndInvalidOnesGiveErrors()
        {
            foreach (string valid in new[] { "Name = 'O''Brien'", "[City] <> 'Paris' AND NOT (Id >= 2 OR Name LIKE 'A%')",
                "City IS NOT NULL", "Id NOT IN (1, 2.5)", "Id NOT BETWEEN -1 AND 2 or name not like '_b%'" })
            {
                Assert.True(SqlQuery.IsValid(valid), valid);
            }
            foreach (string invalid in new[] { "", "Name =", "Name = 'x", "Id IN ()", "(Id = 1", "Id = 1 AND", "Name LIKE 5", "Id = Name", "Id BETWEEN 1" })
            {
                Assert.NotEmpty(SqlQuery.Parse(invalid).Errors);
            }
            Assert.Equal("Unexpected token 'Name' found. Expected STRING, NUMBER.", SqlQuery.Parse("Id = Name").Errors[0].Message);
        }

        [Fact]
        public void ConditionIsSimpleWhenEveryComparedColumnIsIndexed()
        {
            string[] indexed = { "Id", "CustomerId" };
            Assert.True(SqlQuery.IsSimple(SqlQuery.Parse("id = 1 OR [CustomerId] IN (2, 3)"), indexed));
            Assert.False(SqlQuery.IsSimple(SqlQuery.Parse("Id = 1 OR Total > 10"), indexed));
        }

        [Fact]
        public void AutoCompleteOffersColumnsOrTheKeywordsThatMayFollow()
        {
            string[] columns = { "Id", "Order Date" };
            Assert.Equal(new[] { "NOT", "Id", "[Order Date]" }, SqlQuery.AutoCompleteWords("Id = 1 AND (I", columns).OrderBy(w => w != "NOT"));
            Assert.Equal(new[] { "NOT", "NULL" }, SqlQuery.AutoCompleteWords("Id IS N", columns));
            Assert.Equal(new[] { "AND", "OR" }, SqlQuery.AutoCompleteWords("Id BETWEEN 1 AND 2 ", columns));
            Assert.Empty(SqlQuery.AutoCompleteWords("Id = ", columns));
        }
    }
}
