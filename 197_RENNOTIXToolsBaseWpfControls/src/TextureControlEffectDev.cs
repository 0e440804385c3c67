/*
 * Development variant of the texture effect that loads the shader from the source tree instead of
 * the embedded resource and rebuilds it while the program runs. The source tree is located from
 * the path of this source file at build time. An edit to the .fx source triggers an fxc compile
 * that rewrites the .ps file. That rewrite is seen by the other watcher and reloads the shader.
 * Both steps go through 200 ms DelayedUpdate objects bound to the effect's Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.WpfControls
{
    public class TextureControlEffectDev : TextureControlEffect
    {
        public TextureControlEffectDev()
            : base(false)
        {
            // Loads the current .ps file before any watcher exists, so the effect renders even if
            // no file ever changes.
            ReloadShader();

            shaderReloadDelay = new DelayedUpdate(ReloadShader, TimeSpan.FromMilliseconds(200), Dispatcher);
            shaderCompileDelay = new DelayedUpdate(CompileShader, TimeSpan.FromMilliseconds(200), Dispatcher);

            // FileSystemWatcher throws when the directory does not exist, for example when the
            // source tree is absent. The exception is swallowed so the effect still works, only
            // without live reload.
            try
            {
                watcherShader = new FileSystemWatcher(Path.GetDirectoryName(ShaderFilename), Path.GetFileName(ShaderFilename));
                watcherShaderSource = new FileSystemWatcher(Path.GetDirectoryName(ShaderFilename), Path.GetFileName(ShaderSourceFilename));

                watcherShader.Changed += OnShaderChanged;
                watcherShaderSource.Changed += OnShaderSourceChanged;

                watcherShader.EnableRaisingEvents = true;
                watcherShaderSource.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
            }
        }


        public override void Dispose()
        {
            // Watchers go first so they stop raising events before the delays they feed are
            // released.
            DisposableUtil.DisposeAndNull(ref watcherShader);
            DisposableUtil.DisposeAndNull(ref watcherShaderSource);
            DisposableUtil.DisposeAndNull(ref shaderReloadDelay);
            DisposableUtil.DisposeAndNull(ref shaderCompileDelay);
        }


        public string ShaderSourceFilename => ShaderDirectory + "TextureControl.fx";

        public string ShaderFilename => ShaderDirectory + "TextureControl.ps";

        FileSystemWatcher watcherShader;
        FileSystemWatcher watcherShaderSource;
        DelayedUpdate shaderReloadDelay;
        DelayedUpdate shaderCompileDelay;

        string shaderDirectory;
        /// <summary>
        /// Computed once and cached. A source file at D:\proj\src\TextureControlEffectDev.cs gives
        /// D:\proj\src\Shader\.
        /// </summary>
        string ShaderDirectory => shaderDirectory ?? (shaderDirectory = GetSourceDirectory() + "\\Shader\\");


        /// <summary>
        /// Called with no argument, so the CallerFilePath attribute supplies the full path of this
        /// source file as it was at build time.
        /// </summary>
        string GetSourceDirectory([System.Runtime.CompilerServices.CallerFilePath] string filepath = null)
        {
            return Path.GetDirectoryName(filepath);
        }


        void ReloadShader()
        {
            try
            {
                PixelShader = new PixelShader { UriSource = new Uri(ShaderFilename) };
            }
            catch (Exception e)
            {
                TraceSink.TraceError("TextureControl", "Exception: {0}", e);
            }

            UpdateProperties();
        }


        void CompileShader()
        {
            string fxcCompiler = ProjectPath.Path + "\\external\\DirectXSDK\\Utilities\\bin\\x64\\fxc.exe";
            // Targets pixel shader model 2.0 with entry point main and writes the result over
            // ShaderFilename, which the shader watcher then picks up.
            string fxcArguments = $"/Tps_2_0 /Emain /Fo \"{ShaderFilename}\" \"{ShaderSourceFilename}\"";
            var sourceInfo = new ProcessStartInfo(fxcCompiler)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                Arguments = fxcArguments
            };
            var mup = new Process { StartInfo = sourceInfo };
            mup.Start();
            // Standard error is read to the end before WaitForExit, so a full pipe buffer cannot
            // stop fxc from exiting.
            string errors = mup.StandardError.ReadToEnd();
            mup.WaitForExit();
            if (mup.ExitCode != 0)
            {
                MessageBox.Show($"Shader compilation failed:\nCall:\n{fxcCompiler} {fxcArguments}\n\nError:\n{errors}");
            }
        }


        /// <summary>
        /// Watcher events arrive on a worker thread, so the handlers only queue the work.
        /// </summary>
        void OnShaderChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            shaderReloadDelay.QueueUpdate();
        }


        void OnShaderSourceChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            shaderCompileDelay.QueueUpdate();
        }
    }
}
