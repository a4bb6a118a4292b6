/*
 * Drives AgentBase's MainLoop through a small subclass whose Process hands each call's number to a
 * test-supplied function, with a ListLogger collecting what is logged. The tests pin down the
 * loop's error handling: a failing Process is retried ten times with a warning each time, then the
 * eleventh failure is logged as an error and looping goes on; OutOfMemoryException escapes at
 * once. A third test checks that clearing KeepLooping or disposing the agent ends the loop
 * promptly, even when it is inside a long polling wait.
 */
using System;
using System.Linq;
using System.Threading;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Xunit;

namespace Soltalin.Integration.Agent.Tests
{
    public class AgentBaseTests
    {
        /// <summary>
        /// Counts calls and passes the 1-based call number to the supplied function, so a test can
        /// decide per call whether Process succeeds, throws or stops the loop.
        /// </summary>
        private class Agent : AgentBase
        {
            private readonly Func<int, bool> _process;
            public int Calls;

            public Agent(Func<int, bool> process, ListLogger logger) : base(logger)
            {
                _process = process;
                Name = "TestAgent";
            }

            public override bool Process() => _process(++Calls);
        }

        [Fact]
        public void MainLoop_retries_a_failing_process_ten_times_then_logs_the_error_and_goes_on()
        {
            var logger = new ListLogger();
            Agent agent = null;
            // agent is declared first so the lambda can reach it and clear KeepLooping on call 11;
            // without that, the loop would keep retrying forever.
            agent = new Agent(call =>
            {
                if (call == 11) agent.KeepLooping = false;
                throw new InvalidOperationException("falha " + call);
            }, logger) { KeepLooping = true };

            agent.MainLoop();

            // Calls 1 to 10 each give a warning that the loop waits 500ms before retrying; call 11
            // is logged as an error, and the loop ends only because that call cleared KeepLooping.
            Assert.Equal(11, agent.Calls);
            Assert.Equal(10, logger.Entries.Count(e => e.StartsWith("WARN") && e.Contains("Will wait for 500ms")));
            Assert.True(logger.Has("ERROR", "falha 11"));
        }

        [Fact]
        public void MainLoop_lets_an_exception_it_must_not_swallow_through_at_once()
        {
            // No retry may happen here, so Calls stays at 1.
            var agent = new Agent(call => throw new OutOfMemoryException(), new ListLogger()) { KeepLooping = true };

            Assert.Throws<OutOfMemoryException>(() => agent.MainLoop());
            Assert.Equal(1, agent.Calls);
        }

        [Fact]
        public void MainLoop_ends_within_the_polling_wait_once_KeepLooping_is_cleared_or_the_agent_disposed()
        {
            // Both ways of stopping are tried in turn, each on a fresh agent and thread.
            foreach (var parar in new Action<Agent>[] { a => a.KeepLooping = false, a => a.Dispose() })
            {
                var started = new ManualResetEventSlim();
                // With a 60-second polling interval, the loop can end inside the 1-second join
                // only if stopping cuts the wait short; started proves the first Process call ran
                // before the stop.
                var agent = new Agent(call => { started.Set(); return true; }, new ListLogger()) { KeepLooping = true, PollingInterval = 60000 };
                Exception erro = null;
                // The loop runs on its own thread, and any exception is caught into erro, because
                // an exception thrown on that thread would not fail the test.
                var thread = new Thread(() => { try { agent.MainLoop(); } catch (Exception ex) { erro = ex; } });
                thread.Start();

                Assert.True(started.Wait(5000));
                parar(agent);

                Assert.True(thread.Join(1000));
                Assert.Null(erro);
                Assert.Equal(1, agent.Calls);
            }
        }
    }
}
