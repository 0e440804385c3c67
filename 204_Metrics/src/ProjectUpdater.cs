using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Metrics
{
  /// <summary>
  /// Singleton Class handle delete/write/update project and perforce files
  /// </summary>
  public class ProjectUpdater
  {
    //The following is an implementation of the "Initialization On Demand Holder" singleton pattern
    private class InternalInstance
    {
      static InternalInstance() { }
      internal static readonly ProjectUpdater Instance = new ProjectUpdater();
    }

    public static ProjectUpdater Instance
    {
      get { return InternalInstance.Instance; }
    }

    public ProjectUpdater()
    {
    }

    /// <summary>
    /// Deletes all files given a folderpath
    /// </summary>
    /// <param name="folderpath">folder path containing the files to delete</param>
    public void DeleteAllFilesInFolder(string folderpath)
    {
      try
      {
        DirectoryInfo di = new DirectoryInfo(folderpath);
        FileInfo[] fi = di.GetFiles("*");
        foreach (FileInfo file in fi)
        {
          file.Attributes = FileAttributes.Normal;
          // "//" is accepted as a separator by Windows path handling; the attribute reset clears
          // read-only so the delete succeeds.
          File.Delete(folderpath + "//" + file.Name);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("DeleteAllFilesInFolder: " + ex.Message);
        // Any failure ends the whole application after the message.
        Application.Exit();
      }      
    }

    /// <summary>
    /// Deletes tmp files given a folderpath
    /// </summary>
    /// <param name="folderpath">folder path containing the tmp files to delete</param>
    public void DeleteTmpFilesInFolder(string folderpath)
    {
      DirectoryInfo di = new DirectoryInfo(folderpath);
      // The pattern matches files with at least two dots ending in .tmp, such as the
      // "name.ext.tmp" copies made by MakeTempFile.
      FileInfo[] fi = di.GetFiles("*.*.tmp");
      foreach (FileInfo file in fi)
      {
        file.Attributes = FileAttributes.Normal;
        File.Delete(folderpath + "//" + file.Name);
      }
    }

    /// <summary>
    /// Append specified filename into the VisualStudio project file.
    /// </summary>
    /// <param name="filename">Header file to add to project</param>
    public void AddFileToProject(string filename)
    {
      string projectFolder = MetricsConfig.Instance.GetAppSetting("ProjectFolder");
      string projectFile = MetricsConfig.Instance.GetAppSetting("ProjectFile");

      // The project file is checked out before editing so it is writable.
      CheckoutFileFromPerforce(projectFile, projectFolder);

      //Get settings from the individual configuration file
      string metricsDir = MetricsConfig.Instance.GetAppSetting("MetricsPath");
      string metricsFilter = MetricsConfig.Instance.GetAppSetting("MetricsFilter");

      //read in the file and place in buffer
      string buffer = "";
      string readLine = "";
      StreamReader projectFileIn = new StreamReader(projectFolder + "//" + projectFile);
      while ((readLine = projectFileIn.ReadLine()) != null)
      {
        buffer += readLine + "\r\n";

        //add filename after the filter, have to add in tabs
        if (readLine == "\t\t\t\tName=\"" + metricsFilter + "\"")
        {
          // Returns null at end of file, which appends an empty line without failing.
          readLine = projectFileIn.ReadLine(); //read the next line because the closing XML is on a new line
          buffer += readLine + "\r\n";

          string newNode = "";
          // The new File node uses five-tab attributes to match the project file layout.
          newNode += "\t\t\t\t<File\r\n\t\t\t\t\tRelativePath=\"";
          newNode += filename;
          newNode += "\"\r\n\t\t\t\t\t>\r\n\t\t\t\t</File>";
          buffer += newNode + "\r\n";
        }
      }
      projectFileIn.Close();

      //remove \r\n in the end
      buffer = buffer.TrimEnd(new char[] { '\r', '\n' });

      //write buffer back to the file
      StreamWriter projectFileOut = new StreamWriter(projectFolder + "//" + projectFile);
      projectFileOut.WriteLine(buffer);
      projectFileOut.Close();
    }

    /// <summary>
    /// Adds file to perforce
    /// </summary>
    /// <param name="filename"></param>
    public void AddFileToPerforce(string filename, string dirpath)
    {
      RunCommand("p4.exe", "add \"" + filename + "\"", dirpath);
    }

    /// <summary>
    /// Deletes file from perforce
    /// </summary>
    /// <param name="filename"></param>
    public void DeleteFileFromPerforce(string filename, string dirpath)
    {
      RunCommand("p4.exe", "delete \"" + filename + "\"", dirpath);
    }

    /// <summary>
    /// Checkout file from perforce
    /// </summary>
    /// <param name="filename"></param>
    public void CheckoutFileFromPerforce(string filename, string dirpath)
    {
      RunCommand("p4.exe", "edit \"" + filename + "\"", dirpath);
    }

    public void RevertFileFromPerforce(string filename, string dirpath)
    {
      RunCommand("p4.exe", "revert \"" + filename + "\"", dirpath);
    }

    /// <summary>
    /// Runs a command in a process shell 
    /// </summary>
    /// <param name="cmd">command to run</param>
    /// <param name="arg">arguments to append to the command</param>
    /// <param name="wd">working directory of the command</param>
    private string RunCommand(string cmd, string arg, string wd)
    {
      Process startProcess = new Process();
      startProcess.StartInfo.FileName = cmd; //file to be start
      startProcess.StartInfo.Arguments = arg; //additional arguments are specified 
      startProcess.StartInfo.WorkingDirectory = wd; //working directory is specified
      startProcess.StartInfo.CreateNoWindow = true; //hide the window
      startProcess.StartInfo.UseShellExecute = false;
      startProcess.StartInfo.RedirectStandardOutput = true;
      startProcess.Start();
      // Output is read before waiting for exit, so a child writing more than the pipe buffer holds
      // cannot block.
      string output = startProcess.StandardOutput.ReadToEnd();
      startProcess.WaitForExit(); //wait until process is completed

      return output; //returns the output
    }

    /// <summary>
    /// Clears specified filter node of any XML children
    /// </summary>
    /// <param name="projectfile">Project file to edit</param>
    public void ClearProjectNode(string projectfile)
    {
      //Get settings from the individual configuration file
      string metricsFilter = MetricsConfig.Instance.GetAppSetting("MetricsFilter");

      //read in the project file and remove lines from ">Files.cs</File>" to "</Filter>"
      //Keep all other lines
      string buffer = "";
      string readLine = "";
      StreamReader projectFileIn = new StreamReader(projectfile);
      while ((readLine = projectFileIn.ReadLine()) != null)
      {
        buffer += readLine + "\r\n";

        // Keeps the filter name line and the line after it, then skips everything up to and
        // including the three-tab </Filter>, which is kept.
        if (readLine == "\t\t\t\tName=\"" + metricsFilter + "\"")
        {
          readLine = projectFileIn.ReadLine(); //read the next line because the closing XML is on a new line
          buffer += readLine + "\r\n";

          // If no </Filter> is found, the rest of the file is dropped.
          while ((readLine = projectFileIn.ReadLine()) != null)
          {
            if (readLine == "\t\t\t</Filter>")
            {
              buffer += readLine + "\r\n";
              break;
            }            
          }
        }
      }
      projectFileIn.Close();

      //remove \r\n in the end
      buffer = buffer.TrimEnd(new char[] { '\r', '\n' });

      //write buffer back to the file
      StreamWriter projectFileOut = new StreamWriter(projectfile);
      projectFileOut.WriteLine(buffer);
      projectFileOut.Close();
    }

    /// <summary>
    /// Special case where a separate header file is created in a temp directory
    /// So that the header file is always treated at changed
    /// </summary>
    /// <param name="file">filename of the temp file to create</param>
    /// <param name="dir">directory of the temp file to create</param>
    public void MakeTempFile(string file, string dir)
    {
      try
      {
        string fileNameIn = Path.Combine(dir, file);
        string fileNameOut = Path.Combine(dir, file + ".tmp");
        // Overwrites any earlier .tmp copy of the same file.
        File.Copy(fileNameIn, fileNameOut, true);
      }
      catch (Exception ex)
      {
        MessageBox.Show("MakeTempFile: " + ex.Message);
        Application.Exit();
      }
      
    }

    /// <summary>
    /// Removes the temp file and revert the original back
    /// </summary>
    /// <param name="file">original filename to revert</param>
    /// <param name="dir">original directory to revert</param>
    public void RevertTempFile(string file, string dir)
    {
      try
      {
        string fileNameIn = Path.Combine(dir, file + ".tmp");
        string fileNameOut = Path.Combine(dir, file);
        File.Copy(fileNameIn, fileNameOut, true);
        // Clears read-only so the delete succeeds on files checked in read-only.
        File.SetAttributes(fileNameIn, FileAttributes.Normal);
        File.Delete(fileNameIn);
      }
      catch (Exception ex)
      {
        MessageBox.Show("RevertTempFile: " + ex.Message);
        Application.Exit();
      }
    }
  }
}
