/*
 * Checks message building in the resource library. A blank comment drops the reason part of a
 * lookup message. One reflection wrapper is unwrapped, and the inner messages of an aggregate are
 * joined by newlines. Tags are removed from a "+"-joined tag string only together with their
 * conditional marker, and tag values are split on commas.
 */
using System;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;
using Xunit;

namespace Backend.Tests.GartaDexResources
{
    public class GartaDexResourcesTests
    {
        [Fact]
        public void Blank_lookup_comment_cuts_the_reason_slot_from_the_message()
        {
            // A whitespace comment counts as blank: the message ends at a period instead of ":
            // reason".
            Assert.Equal("Report option lookup failed.", new ReportOptionLookupFailedException(" ").GetErrorMessage());
            Assert.Equal("Report option lookup failed: no match", new ReportOptionLookupFailedException("no match").GetErrorMessage());
        }

        [Fact]
        public void Error_message_unwraps_one_reflection_layer_and_joins_aggregates()
        {
            var wrapped = new TargetInvocationException(new NoDataSourceException());
            var aggregate = new AggregateException(new InvalidOperationException("a"), wrapped);

            // With true, the TargetInvocationException is unwrapped and the inner message is used.
            Assert.Equal("No data source.", wrapped.GetErrorMessage(true));
            // An aggregate's inner messages are joined with Environment.NewLine, and the wrapped
            // one is unwrapped as well.
            Assert.Equal("a" + Environment.NewLine + "No data source.", aggregate.GetErrorMessage());
        }

        [Fact]
        public void Conditional_tag_is_removed_with_its_question_mark_only()
        {
            // With the conditional flag, Hide is removed together with the "?" that follows it.
            Assert.Equal("Rows+Sum", JetTags.RemoveTag("Rows+Hide+?+Sum", JetTags.Hide, true));
            // Without a following "?", the conditional removal leaves Hide in place.
            Assert.Equal("Rows+Hide+Sum", JetTags.RemoveTag("Rows+Hide+Sum", JetTags.Hide, true));
            // The Key tag's value is split on commas.
            Assert.Equal(new[] { "No.", "Name" }, JetTags.GetTagValues("Rows+Key=No.,Name", JetTags.Key));
        }
    }
}
