/*
 * Measures how long a repository holding a caller-chosen number of records takes to build, write
 * to disk and read back. Main parses the record count from the first argument and passes it to
 * StressRepository. StressRepository builds the repository with CreateRepository, writes it to a
 * fixed file in the temp folder, then reads that same file, printing the elapsed milliseconds
 * after each phase. st_rd_th supplies ordinal suffixes for the record comments, and the nested
 * Messages and Results classes hold the usage text and exit codes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Apps.RepositoryStress
{
    class Program
    {
        static int Main(string[] args)
        {
            var app = new G2Application(args, Messages.APPLICATION_NAME, false);
            // Exit code is -1 with the usage text when there is no argument, -2 when the first
            // argument is not an int, and 0 otherwise; extra arguments are ignored.
            if (app.Args.Length <= 0)
            {
                Console.WriteLine(Messages.USAGE);
                return (int)Results.FAILURE_NO_ARGUMENTS;
            }
            int numRecordsToCreate;
            if (!int.TryParse(app.Args[0], out numRecordsToCreate))
            {
                Console.WriteLine("Stress testing the Repository FAILED: The first argument must be convertible to an integral number");
                return (int)Results.FAILURE_ARGUMENT_FORMAT;
            }

            // A zero or negative count gets through here, and the creation loop then adds only the
            // master record.
            StressRepository(numRecordsToCreate);
            return (int)Results.SUCCESS;
        }

        static void StressRepository(int numRecordsToCreate)
        {
            var stopwatch = Stopwatch.StartNew();

            var repository = CreateRepository(numRecordsToCreate);
            Console.WriteLine("Stress testing the Repository succeeded. {0} {1} Records {2} after {3}ms", "Creating", numRecordsToCreate, "SUCCEEDED", stopwatch.ElapsedMilliseconds);

            // The file lands at <temp>/RepositoryStress/Stress.repo; CreateDirectory does nothing
            // if the folder already exists, so repeated runs reuse the same path.
            var temp_path = System.IO.Path.GetTempPath();
            var stress_path = System.IO.Path.Combine(temp_path, "RepositoryStress");
            Directory.CreateDirectory(stress_path);
            var repo_path = System.IO.Path.Combine(stress_path, "Stress.repo");
            // Restarting the timer makes each report cover only its own phase.
            stopwatch.Restart();
            var write_res = Storage.WriteRepository(repo_path, repository, Storage.SerializationSettings.STORAGE);
            Console.WriteLine("Stress testing the Repository succeeded. {0} {1} Records {2} after {3}ms", "Writing", numRecordsToCreate, write_res.HasSucceeded ? "SUCEEDED" : "FAILED", stopwatch.ElapsedMilliseconds);

            stopwatch.Restart();
            // Reads back the file just written, so this phase depends on the write above; the
            // loaded result is only checked for success and is not compared with the built
            // repository.
            var load_res = Storage.ReadRepository(repo_path);
            Console.WriteLine("Stress testing the Repository succeeded. {0} {1} Records {2} after {3}ms", "Reading", numRecordsToCreate, load_res.HasSucceeded ? "SUCEEDED" : "FAILED", stopwatch.ElapsedMilliseconds);
        }

        static Repository CreateRepository(int numRecordsToCreate)
        {
            var repository = new Repository("Stress Test Repository", "A repository used for the express purpose of stress-testing write and read times");
            // Every record shares this master, and its three properties are inserted as defaults,
            // so records that never set "DefaultPRoperty" keep "This retains its default value".
            var master = new MasterRecord()
            {
                Name_ = "Actor",
                Version_ = new Version(1, 0, 0, 0)
            };
            master.AddProperties(new[] { 
            DataBackedProperty.Create("Record No.", 0),
            DataBackedProperty.Create("Comment", "No comment"),
            DataBackedProperty.Create("DefaultPRoperty", "This retains its default value")}, PropertyAddMode.InsertAsDefault);

            
            repository.Add(master.SingleValue());

            // Adds numRecordsToCreate records after the master, N+1 entries in total; each sets
            // Record No. to its index i and builds Comment from it, e.g. i = 2 gives "This is the
            // 2nd record."
            for (var i = 0; i < numRecordsToCreate; i++)
            {
                Record record = new Record(master, "An Actor");
                record.AccessProperty("Record No.").Payload.Set(i);
                record.AccessProperty("Comment").Payload.Set(String.Format("This is the {0}{1} record.", i, st_rd_th(i)));
                repository.Add(record.SingleValue());
            }

            return repository;
        }

        static string st_rd_th(int number)
        {
            string[] suffixes = { "th", "st", "nd", "rd", "th" };
            // When the last two digits are 11 to 13 the suffix is always "th" (111 gives "111th");
            // otherwise the last digit picks from the table, with digits 4 to 9 clamped to index
            // 4, so 23 gives "rd", 7 gives "th" and 0 gives "th".
            var lastTwo = number % 100;
            if (lastTwo >= 11 && lastTwo <= 13)
                return "th";
            return suffixes[Math.Min(number % 10, 4)];
        }

        private static class Messages
        {
            /// <summary>
            /// The usage text is built from the full path of the running executable.
            /// </summary>
            public static readonly string APPLICATION_NAME = Process.GetCurrentProcess().MainModule.FileName;
            public static readonly string USAGE = "Stress testing the Repository FAILED: Usage: " + APPLICATION_NAME + " <numRecordsToCreate>";
            private const string OPERATION = "Stress testing the Repository ";
            private const string SUCCESS = "Stress testing the Repository succeeded. ";
            private const string FAILURE = "Stress testing the Repository FAILED: ";

            public const string ARGUMENT_FORMAT = "Stress testing the Repository FAILED: The first argument must be convertible to an integral number";

            public const string REPORT = "Stress testing the Repository succeeded. {0} {1} Records {2} after {3}ms";
        }

        private static class Results
        {
            public const int SUCCESS = 0;
            public const int FAILURE_NO_ARGUMENTS = -1;
            public const int FAILURE_ARGUMENT_FORMAT = -2;
        }
    }
}
