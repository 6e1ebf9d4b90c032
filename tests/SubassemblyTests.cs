/*
 * Runs the host executable under mono as a child process and checks what the subassembly prints
 * and which proxy library it leaves in the run folder. The template text is read once for the
 * whole test class. Each test instance gets its own folder holding copies of the host and the
 * subassembly. Tests write the template, or a variant of it, adjust file write times, then call
 * Run and assert on exit code, output, error text and whether the library file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    /// <summary>
    /// The static constructor runs once per process and reads the template from the host
    /// executable's folder, so each run is the example host in a folder of its own under mono.
    /// </summary>
    public class SubassemblyTests
    {
        /// <summary>
        /// Expected suffix after each member name; Run("Draw") should print "Draw" + Filled + "\n".
        /// </summary>
        private const String Filled = " RStO12_Tafel_5_V2020_1 a5e0a8465d45403e81559c895ec826a2 13.0.1361.0";
        private static readonly String Built = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly String Template = File.ReadAllText(Path.Combine(Built, "ProxyDllTemplate.tpl"));

        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder and never sees a
        /// library compiled by another test.
        /// </summary>
        private readonly String _folder = Path.Combine(Built, "runs", Guid.NewGuid().ToString("N"));
        private String TemplateFile => Path.Combine(_folder, "ProxyDllTemplate.tpl");
        private String LibraryFile => Path.Combine(_folder, "a5e0a8465d45403e81559c895ec826a2_Proxy.dll");

        public SubassemblyTests()
        {
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(Built, "Host.exe"), Path.Combine(_folder, "Host.exe"));
            File.Copy(Path.Combine(Built, "Subassembly.dll"), Path.Combine(_folder, "Subassembly.dll"));
        }

        private (int ExitCode, String Output, String Error) Run(params String[] members)
        {
            // Members are joined with spaces and become the host's args, one method call each, in
            // order.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe " + String.Join(" ", members))
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process host = Process.Start(start))
            {
                // Stderr is drained asynchronously while stdout is read, so neither full pipe can
                // block the child.
                var error = host.StandardError.ReadToEndAsync();
                String output = host.StandardOutput.ReadToEnd();
                // ExitCode is read only after the process has exited.
                host.WaitForExit();
                return (host.ExitCode, output, error.Result);
            }
        }

        [Fact]
        public void EachMemberIsForwardedToTheCompiledProxy()
        {
            File.WriteAllText(TemplateFile, Template);

            var run = Run("Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters");

            Assert.Equal(0, run.ExitCode);
            // RemoveEmptyEntries drops the element after the trailing newline, leaving one line
            // per forwarded member.
            Assert.Equal(new[] { "Draw" + Filled, "GetLogicalNames" + Filled, "GetInputParameters" + Filled, "GetOutputParameters" + Filled },
                run.Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.True(File.Exists(LibraryFile));
        }

        [Fact]
        public void TheLibraryIsCompiledAnewOnlyWhenTheTemplateIsNewer()
        {
            File.WriteAllText(TemplateFile, Template);
            Assert.Equal(0, Run("Draw").ExitCode);
            DateTime built = new DateTime(2026, 1, 1);
            // Backdating the library lets the next step make the template strictly newer.
            File.SetLastWriteTime(LibraryFile, built);

            File.WriteAllText(TemplateFile, Template.Replace("\"Draw \"", "\"Changed \""));
            // One minute newer than the library, so the next run recompiles and prints "Changed".
            File.SetLastWriteTime(TemplateFile, built.AddMinutes(1));
            Assert.Equal("Changed" + Filled + "\n", Run("Draw").Output);

            File.WriteAllText(TemplateFile, Template);
            File.SetLastWriteTime(LibraryFile, built);
            // Equal write times do not count as newer, so the library built from the changed
            // template stays in use.
            File.SetLastWriteTime(TemplateFile, built);
            Assert.Equal("Changed" + Filled + "\n", Run("Draw").Output);
        }

        [Fact]
        public void AMissingTemplateIsNeededOnlyWhenThereIsNoLibrary()
        {
            var run = Run("Draw");
            Assert.NotEqual(0, run.ExitCode);
            // With neither template nor library present, the static constructor fails and the
            // error surfaces wrapped in TypeInitializationException.
            Assert.Matches("TypeInitializationException(.|\n)*FileNotFoundException", run.Error);

            File.WriteAllText(TemplateFile, Template);
            Assert.Equal(0, Run("Draw").ExitCode);
            File.Delete(TemplateFile);

            // Once a library exists, the run succeeds without the template.
            Assert.Equal("Draw" + Filled + "\n", Run("Draw").Output);
        }

        [Fact]
        public void ATemplateThatDoesNotCompileLeavesNoLibrary()
        {
            File.WriteAllText(TemplateFile, Template);
            Assert.Equal(0, Run("Draw").ExitCode);
            File.WriteAllText(TemplateFile, Template.Replace("public void Draw()", "public void Draw("));
            // The broken template must be newer than the library just built, or it would not be
            // compiled.
            File.SetLastWriteTime(TemplateFile, DateTime.Now.AddMinutes(1));

            var run = Run("Draw");
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Failed to compile assembly from source!", run.Error);
            // The failed compile leaves no library behind, not even the earlier one.
            Assert.False(File.Exists(LibraryFile));

            File.WriteAllText(TemplateFile, Template);
            // With no library left, the restored template is compiled again.
            Assert.Equal("Draw" + Filled + "\n", Run("Draw").Output);
        }
    }
}
