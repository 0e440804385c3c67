/*
 * Checks that CommandManager passes each command to its registered command preparer before running
 * it, in the expected order for single commands, composite scopes, undo and redo. SetUp registers
 * a Log as the preparer and installs a new CommandContext, and TearDown removes both. When the Log
 * asks a TestCommand to prepare, the command writes a "prepared" entry. When it runs, it writes an
 * "executed" entry and returns a linked inverse for undo, so each test can assert the whole
 * sequence of entries. A FailPreparation outcome makes preparation return false, and the expected
 * logs show that this stops the step before anything executes.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.CommandSystem;
using JetBrains.Annotations;
using NUnit.Framework;

using Command = RENNOTIX.Tools.CommandSystem.Command;

namespace RENNOTIX.Base.CommandSystem.Tests
{
	[TestFixture]
	public class CommandManagerTests
	{
		[SetUp]
		public void SetUp()
		{
			// currentLog must be set before any command runs, because TestCommand reaches the log
			// only through this static field.
			currentLog = log = new Log();
			CommandManager.AddCommandPreparer(log);
			CommandManager.SetCommandContext(new CommandContext());
		}

		[TearDown]
		public void TearDown()
		{
			// Clearing the context and removing this test's Log keeps history and preparers from
			// carrying over into the next test, which registers a new Log.
			CommandManager.DestroyCommandContext();
			CommandManager.RemoveCommandPreparer(log);
			currentLog = null;
		}

		[Test]
		public void SimplePrepareExecute()
		{
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
			CommandManager.Undo();

			// Undo runs the inverse "!1" that Execute returned, and that inverse is also sent to
			// the preparer first.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("!1"), Execute("!1"));
		}

		[Test]
		public void CompositePrepareExecute()
		{
			using (var composite = new CompositeCommandScope("Composite"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
				log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"));
				composite.Commit();
			}

			CommandManager.Undo();
			// Inside the scope each command is prepared and executed at once. Undoing the
			// committed composite prepares every inverse, newest first, before executing any of
			// them.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"), Prepare("!1"), Execute("!2"), Execute("!1"));
		}

		[Test]
		public void NestedCompositePrepareExecute()
		{
			using (var composite1 = new CompositeCommandScope("Composite 1"))
			{
				// Committing the inner scope places it inside the outer one, so the single Undo
				// below produces the same log as the flat composite test.
				using (var composite2 = new CompositeCommandScope("Composite 2"))
				{
					Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
					Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
					composite2.Commit();
				}
				log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"));
				composite1.Commit();
			}

			CommandManager.Undo();
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"), Prepare("!1"), Execute("!2"), Execute("!1"));
		}

		[Test, Sequential]
		public void NestedCompositePrepareExecuteWithCancel([Values(0, 1, 2)] int cancelScope)
		{
			using (var parent = new CompositeCommandScope("Composite 1"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
				using (var composite2 = new CompositeCommandScope("Composite 2"))
				{
					Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
					Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("3", CommandOutcome.Succeed)));
					if (cancelScope != 2)
						composite2.Commit();
				}
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("4", CommandOutcome.Succeed)));
				if (cancelScope != 1)
					parent.Commit();
			}
			// With cancelScope 1 nothing was committed, so there is no history entry to undo or
			// redo.
			if (cancelScope != 1)
			{
				CommandManager.Undo();
				CommandManager.Redo();
			}
			if (cancelScope == 0 || cancelScope == 1)
			{
				// For cancelScope 1, the inverse entries in this list come from disposing the
				// uncommitted outer scope, which rolls back all four commands. For cancelScope 0,
				// the same entries come from Undo. In both cases every inverse is prepared before
				// any is executed.
				var allLogs = new List<string>
				{
					Prepare("1"), Execute("1"),
					Prepare("2"), Execute("2"),
					Prepare("3"), Execute("3"),
					Prepare("4"), Execute("4"),
					Prepare("!4"), Prepare("!3"),
					Prepare("!2"), Prepare("!1"),
					Execute("!4"), Execute("!3"),
					Execute("!2"), Execute("!1"),
				};
				// Only the fully committed case runs Redo, which again prepares all four commands
				// before executing any of them.
				if (cancelScope == 0)
					allLogs.AddRange(new[]
					{
						Prepare("1"), Prepare("2"),
						Prepare("3"), Prepare("4"),
						Execute("1"), Execute("2"),
						Execute("3"), Execute("4")
					});
				log.AssertContents(allLogs.ToArray());
			}
			else if (cancelScope == 2)
			{
				// Disposing the uncommitted inner scope rolls back 3 and 2 together. The outer
				// scope then holds only 1 and 4, so Undo and Redo touch just those two.
				log.AssertContents(
					Prepare("1"), Execute("1"),
					Prepare("2"), Execute("2"),
					Prepare("3"), Execute("3"),
					Prepare("!3"), Prepare("!2"),
					Execute("!3"), Execute("!2"),
					Prepare("4"), Execute("4"),
					Prepare("!4"), Prepare("!1"),
					Execute("!4"), Execute("!1"),
					Prepare("1"), Prepare("4"),
					Execute("1"), Execute("4")
				);
			}
		}

		[Test, Sequential]
		public void PrepareOnUndoAndRedo()
		{
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
			CommandManager.Undo();
			CommandManager.Redo();
			// Redo goes through the preparer again, so a command is prepared each time it runs,
			// not only the first time.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("!1"), Execute("!1"), Prepare("1"), Execute("1"));
		}

		[Test, Sequential]
		public void PrepareOnUndoWithFail()
		{
			// This inverse fails to prepare; passing it to the three-argument constructor makes
			// undo use it instead of a default inverse.
			var inverse = new TestCommand("!1", CommandOutcome.FailPreparation);
			var command = new TestCommand("1", CommandOutcome.Succeed, inverse);
			Assert.IsTrue(CommandManager.TryExecuteCommand(command));
			CommandManager.Undo();
			// The failed preparation stops the undo before "!1" executes.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("!1"));
		}

		[Test, Sequential]
		public void PrepareOnMultiUndoAndRedo()
		{
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
			CommandManager.Undo(2);
			CommandManager.Redo(2);
			// Outside a composite, each step of a multi-step undo or redo is prepared and executed
			// before the next step begins.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"), Execute("!2"), Prepare("!1"), Execute("!1"), Prepare("1"), Execute("1"), Prepare("2"), Execute("2"));
		}

		[Test, Sequential]
		public void PrepareOnMultiUndoAndRedoWithFail1()
		{
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
			var inverse = new TestCommand("!2", CommandOutcome.FailPreparation);
			var command = new TestCommand("2", CommandOutcome.Succeed, inverse);
			Assert.IsTrue(CommandManager.TryExecuteCommand(command));
			CommandManager.Undo(2);
			CommandManager.Redo(2);
			// The first undo step fails to prepare, so nothing is undone and Redo(2) has nothing
			// to run; the log ends at "!2 prepared".
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"));
		}

		[Test, Sequential]
		public void PrepareOnMultiUndoAndRedoWithFail2()
		{
			var inverse = new TestCommand("!1", CommandOutcome.FailPreparation);
			var first = new TestCommand("1", CommandOutcome.Succeed, inverse);
			Assert.IsTrue(CommandManager.TryExecuteCommand(first));
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
			CommandManager.Undo(2);
			CommandManager.Redo(2);
			// Undo reverses 2 and then stops at "!1". Redo(2) then re-runs only 2, the one step
			// that was actually undone.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"), Execute("!2"), Prepare("!1"), Prepare("2"), Execute("2"));
		}

		[Test, Sequential]
		public void PrepareOnMultiUndoAndRedoWithFail3()
		{
			var first = new TestCommand("1", CommandOutcome.Succeed);
			Assert.IsTrue(CommandManager.TryExecuteCommand(first));
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
			CommandManager.Undo(2);
			// The new outcome affects only the redo, because the inverse is a separate object that
			// keeps its own Succeed outcome.
			first.SetOutcome(CommandOutcome.FailPreparation);
			CommandManager.Redo(2);
			log.AssertContents(
				Prepare("1"), Execute("1"),
				Prepare("2"), Execute("2"),
				Prepare("!2"), Execute("!2"),
				Prepare("!1"), Execute("!1"),
				Prepare("1")
			);
		}

		[Test, Sequential]
		public void PrepareOnMultiUndoAndRedoWithFail4()
		{
			Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
			var second = new TestCommand("2", CommandOutcome.Succeed);
			Assert.IsTrue(CommandManager.TryExecuteCommand(second));
			CommandManager.Undo(2);
			second.SetOutcome(CommandOutcome.FailPreparation);
			// Redo re-runs 1, then stops when 2 fails to prepare.
			CommandManager.Redo(2);
			log.AssertContents(
				Prepare("1"), Execute("1"),
				Prepare("2"), Execute("2"),
				Prepare("!2"), Execute("!2"),
				Prepare("!1"), Execute("!1"),
				Prepare("1"), Execute("1"),
				Prepare("2")
			);
		}

		[Test, Sequential]
		public void PrepareOnCompositeMultiUndoAndRedoWithFail1()
		{
			using (var composite = new CompositeCommandScope("scope"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));

				var inverse = new TestCommand("!2", CommandOutcome.FailPreparation);
				var command = new TestCommand("2", CommandOutcome.Succeed, inverse);
				Assert.IsTrue(CommandManager.TryExecuteCommand(command));
				composite.Commit();
			}
			CommandManager.Undo(2);
			CommandManager.Redo(2);
			// Preparing the group stops at the first inverse that fails, so "!1" is never prepared
			// and nothing executes. Redo then has nothing to run.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"));
		}

		[Test, Sequential]
		public void PrepareOnCompositeMultiUndoAndRedoWithFail2()
		{
			var inverse = new TestCommand("!1", CommandOutcome.FailPreparation);
			var first = new TestCommand("1", CommandOutcome.Succeed, inverse);
			using (var composite = new CompositeCommandScope("scope"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(first));
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
				composite.Commit();
			}
			CommandManager.Undo(2);
			CommandManager.Redo(2);
			// "!2" prepares but "!1" fails, and neither executes, so the composite undo happens
			// all or not at all.
			log.AssertContents(Prepare("1"), Execute("1"), Prepare("2"), Execute("2"), Prepare("!2"), Prepare("!1"));
		}

		[Test, Sequential]
		public void PrepareOnCompositeMultiUndoAndRedoWithFail3()
		{
			var first = new TestCommand("1", CommandOutcome.Succeed);
			using (var composite = new CompositeCommandScope("scope"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(first));
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("2", CommandOutcome.Succeed)));
				composite.Commit();
			}
			CommandManager.Undo(2);
			first.SetOutcome(CommandOutcome.FailPreparation);
			CommandManager.Redo(2);
			// A composite redo prepares its children in order and stops at the first failure
			// before executing any of them.
			log.AssertContents(
				Prepare("1"), Execute("1"),
				Prepare("2"), Execute("2"),
				Prepare("!2"), Prepare("!1"),
				Execute("!2"), Execute("!1"),
				Prepare("1")
			);
		}

		[Test, Sequential]
		public void PrepareOnCompositeMultiUndoAndRedoWithFail4()
		{
			TestCommand second;
			using (var composite = new CompositeCommandScope("scope"))
			{
				Assert.IsTrue(CommandManager.TryExecuteCommand(new TestCommand("1", CommandOutcome.Succeed)));
				second = new TestCommand("2", CommandOutcome.Succeed);
				Assert.IsTrue(CommandManager.TryExecuteCommand(second));
				composite.Commit();
			}
			CommandManager.Undo(2);
			second.SetOutcome(CommandOutcome.FailPreparation);
			CommandManager.Redo(2);
			// "1" prepares successfully but is not executed, because "2" fails during the group's
			// preparation phase.
			log.AssertContents(
				Prepare("1"), Execute("1"),
				Prepare("2"), Execute("2"),
				Prepare("!2"), Prepare("!1"),
				Execute("!2"), Execute("!1"),
				Prepare("1"), Prepare("2")
			);
		}

		/// <summary>
		/// These helpers build the exact entry texts, so expected lists and logged lines are
		/// formatted the same way.
		/// </summary>
		private static string Prepare(string commandName) => $"{commandName} prepared";
		private static string Execute(string commandName) => $"{commandName} executed";

		/// <summary>
		/// The field is static because the nested TestCommand holds no reference to the fixture
		/// instance. It is null between tests.
		/// </summary>
		[CanBeNull] private static Log currentLog;
		[NotNull] private Log log;

		/// <summary>
		/// DoNothing makes Execute return null instead of the inverse.
		/// </summary>
		private enum CommandOutcome
		{
			Succeed,
			FailPreparation,
			DoNothing,
		}

		private sealed class TestCommand : Command
		{
			/// <summary>
			/// Builds an inverse named "!" plus the name with a Succeed outcome, then points that
			/// inverse back at this command. For example, "1" and "!1" return each other when
			/// executed, so undo and then redo each have a command to run.
			/// </summary>
			public TestCommand([NotNull] string commandName, CommandOutcome outcome)
				: this(commandName, outcome, new TestCommand("!" + commandName, CommandOutcome.Succeed, null))
			{
				this.outcome = outcome;
				inverseCommand.inverseCommand = this;
			}

			public TestCommand([NotNull] string commandName, CommandOutcome outcome, [CanBeNull] TestCommand inverseCommand)
				: base(commandName)
			{
				this.outcome = outcome;
				this.inverseCommand = inverseCommand;
			}

			public void SetOutcome(CommandOutcome value)
			{
				outcome = value;
			}

			/// <summary>
			/// Reached through Log.TryPrepareCommand. It logs every call, including failing ones,
			/// which is why failed steps still appear in the expected logs.
			/// </summary>
			public bool TryPrepare()
			{
				currentLog.Append(Prepare(CommandName));
				return outcome != CommandOutcome.FailPreparation;
			}

			/// <summary>
			/// Returns the linked inverse, which the test logs show the manager runs on undo; only
			/// DoNothing returns null.
			/// </summary>
			[CanBeNull]
			public override Command Execute()
			{
				currentLog.Append(CommandManagerTests.Execute(CommandName));
				return outcome == CommandOutcome.DoNothing ? null : inverseCommand;
			}

			[CanBeNull] private TestCommand inverseCommand;
			private CommandOutcome outcome;
		}

		/// <summary>
		/// Records the entries and also acts as the preparer, handing each preparation request to
		/// the command itself.
		/// </summary>
		private sealed class Log : ICommandPreparer
		{
			public bool TryPrepareCommand(Command command)
			{
				// This cast expects every command prepared during these tests to be a TestCommand;
				// any other type would throw InvalidCastException.
				var testCommand = (TestCommand) command;
				return testCommand.TryPrepare();
			}

			/// <summary>
			/// Marks "format" for JetBrains analyzers. The arguments are formatted with
			/// string.Format and the result goes to Append(string).
			/// </summary>
			[StringFormatMethod("format")]
			public void Append(string format, params object[] args)
			{
				Append(string.Format(format, args));
			}

			public void Append(string text)
			{
				log.Add(text);
			}

			public void AssertContents(params string[] lines)
			{
				// Is.EqualTo compares in order, so this checks the sequence the entries were written
				// in as well as which entries occur and how often.
				Assert.That(log, Is.EqualTo(lines));
			}

			private readonly List<string> log = new List<string>();
		}
	}
}
