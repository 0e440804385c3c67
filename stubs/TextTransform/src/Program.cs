// Stands in for Visual Studio's T4 command-line host TextTransform.exe (not served):
// `TextTransform [-out <file>] <template.tt>` turns the template into a class with the served T4
// engine Mono.TextTemplating, compiles that with the framework's C# code provider (the engine's own
// compiler step wants a csc that Mono here lacks), runs it and writes the text beside the template
// (extension from its output directive, else ".cs").
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Mono.TextTemplating;

namespace TextTransform
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string input = null;
            string output = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-out" && i + 1 < args.Length)
                {
                    output = args[++i];
                }
                else
                {
                    input = args[i];
                }
            }

            if (input == null)
            {
                Console.Error.WriteLine("Usage: TextTransform [-out <file>] <template.tt>");
                return 1;
            }

            input = Path.GetFullPath(input);
            string content = File.ReadAllText(input);
            var generator = new TemplateGenerator();
            string language, code;
            string[] references;
            if (!generator.PreprocessTemplate(input, "GeneratedTextTransformation", "TextTransformation", content, out language, out references, out code))
            {
                return ReportErrors(generator.Errors);
            }

            var parameters = new CompilerParameters { GenerateInMemory = true };
            parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll" }.Concat(references ?? new string[0]).Distinct().ToArray());
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, code);
            if (results.Errors.HasErrors)
            {
                return ReportErrors(results.Errors);
            }

            var template = results.CompiledAssembly.GetType("TextTransformation.GeneratedTextTransformation");
            var instance = Activator.CreateInstance(template);
            var initialize = template.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (initialize != null)
            {
                initialize.Invoke(instance, null);
            }
            var text = (string)template.GetMethod("TransformText").Invoke(instance, null);

            if (output == null)
            {
                var extension = Regex.Match(content, "<#@\\s*output\\s+extension\\s*=\\s*\"([^\"]*)\"");
                output = Path.ChangeExtension(input, extension.Success ? extension.Groups[1].Value : ".cs");
            }
            File.WriteAllText(output, text);
            return 0;
        }

        private static int ReportErrors(CompilerErrorCollection errors)
        {
            foreach (CompilerError error in errors)
            {
                Console.Error.WriteLine(error);
            }
            return 1;
        }
    }
}
