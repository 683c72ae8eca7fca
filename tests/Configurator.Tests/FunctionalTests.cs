/*
 * Tests the Result and Maybe extensions and ValueObject equality. The tests cover how chained
 * steps carry a value, where a failure stops the chain, which steps still run after a failure, and
 * how Try and Conditional choose their outcome.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using Xunit;

namespace Configurator.Tests
{
    public class FunctionalTests
    {
        /// <summary>
        /// Money supplies ValueObject's equality through EqualsCore and its hash through
        /// GetHashCodeCore.
        /// </summary>
        private sealed class Money : ValueObject<Money>
        {
            public Money(int amount) { Amount = amount; }
            public int Amount { get; }
            protected override bool EqualsCore(Money other) => Amount == other.Amount;
            protected override int GetHashCodeCore() => Amount;
        }

        [Fact]
        public async Task AsyncChainCarriesTheValueAndStopsAtTheFirstFailure()
        {
            var steps = new List<string>();
            // Trace: 2 becomes 20, Ensure passes, OnSuccess logs "ok 20", OnFailure is skipped and
            // OnBoth logs "both".
            var ok = await 2.ToTaskResult()
                .OnSuccess(x => Task.FromResult(Result.Ok(x * 10)))
                .Ensure(x => x == 20, "not twenty")
                .OnSuccess(x => steps.Add("ok " + x))
                .OnFailure(() => steps.Add("failure"))
                .OnBoth(() => steps.Add("both"));
            Assert.True(ok.IsSuccess);
            Assert.Equal(20, ok.Value);

            // Ensure fails with "too small", so neither OnSuccess runs and "later" never replaces
            // that error. Both OnFailure steps then run in order, the second one receiving the
            // error text, and OnBoth still runs.
            var failed = await 2.ToTaskResult()
                .Ensure(x => x > 5, "too small")
                .OnSuccess(x => Task.FromResult(Result.Fail<int>("later")))
                .OnSuccess(x => steps.Add("never"))
                .OnFailure(() => steps.Add("failure"))
                .OnFailure(error => steps.Add("error " + error))
                .OnBoth(() => steps.Add("both"));
            Assert.True(failed.IsFailure);
            Assert.Equal("too small", failed.Error);
            Assert.Equal(new[] { "ok 20", "both", "failure", "error too small", "both" }, steps);
        }

        [Fact]
        public void ValueObjectsAreEqualByValue()
        {
            Assert.True(new Money(5).Equals(new Money(5)));
            Assert.Equal(new Money(5).GetHashCode(), new Money(5).GetHashCode());
            Assert.False(new Money(5).Equals(new Money(6)));
            // Equals must return false for null and for a value of another type, not throw.
            Assert.False(new Money(5).Equals(null));
            Assert.False(new Money(5).Equals(5));
        }

        [Fact]
        public async Task TryTurnsAThrownExceptionIntoAnEmptyMaybe()
        {
            // "1".Substring(5) throws, and Try turns that into no value; a failed Result also
            // gives no value, without calling the function.
            var thrown = await 1.ToTaskResult().Try(x => x.ToString().Substring(5));
            var failed = await Task.FromResult(Result.Fail<int>("no")).Try(x => x.ToString());
            var done = await 1.ToTaskResult().Try(x => x.ToString());
            Assert.True(thrown.HasNoValue);
            Assert.True(failed.HasNoValue);
            Assert.Equal("1", done.Value);
        }

        [Fact]
        public async Task OnBothKeepsTheFirstFailure()
        {
            var ran = 0;
            // After a failure, this untyped OnBoth still runs its function, so ran becomes 1, but
            // it keeps "first" and drops "second".
            var first = await Task.FromResult(Result.Fail("first"))
                .OnBoth(() => { ran++; return Task.FromResult(Result.Fail("second")); });
            // On success the function's failure "second" is returned and the second action still
            // runs, so ran becomes 2.
            var second = await Task.FromResult(Result.Ok())
                .OnBoth(() => Task.FromResult(Result.Fail("second")), () => ran++);
            // For a typed failure this OnBoth skips the function, which is why ran stays at 2.
            var skipped = await Task.FromResult(Result.Fail<int>("typed"))
                .OnBoth(() => { ran++; return Task.FromResult(Result.Ok()); });
            Assert.Equal("first", first.Error);
            Assert.Equal("second", second.Error);
            Assert.Equal("typed", skipped.Error);
            Assert.Equal(2, ran);
        }

        [Fact]
        public async Task ConditionalTakesTheBranchThePredicateChooses()
        {
            // 3 > 2 takes the first branch and gives "big 3", 1 takes the second and gives "small
            // 1", and a failure skips both branches and keeps "no".
            var chosen = await Result.Ok(3).Conditional(x => x > 2,
                x => Task.FromResult(Result.Ok("big " + x)), x => Task.FromResult(Result.Ok("small " + x)));
            var other = await Result.Ok(1).Conditional(x => x > 2,
                x => Task.FromResult(Result.Ok("big " + x)), x => Task.FromResult(Result.Ok("small " + x)));
            var failed = await Result.Fail<int>("no").Conditional(x => x > 2,
                x => Task.FromResult(Result.Ok("big")), x => Task.FromResult(Result.Ok("small")));
            Assert.Equal("big 3", chosen.Value);
            Assert.Equal("small 1", other.Value);
            Assert.Equal("no", failed.Error);
        }
    }
}
