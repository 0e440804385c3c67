/*
 * Shows packing options for a set of wave resources, remembers each choice as a user setting, and
 * writes wavebank files from them. The constructor copies the resource IDs, builds the controls,
 * then loads stored defaults into them; every control change handler writes its new value back to
 * the settings store. After the dialog closes, the caller runs SaveWavebanks, which builds one
 * resource per output through CreateNewWavebankResource and passes each to SaveWavebank for
 * checking and writing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using System.IO;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Editor.SoundServices
{
	public partial class CreateWavebankDialog : Form
	{
		#region Constants
		
		/// <summary>
		/// Keys into the user settings store, one for each remembered option, shared by
		/// GetDefaultSettings for reading and the change handlers for writing.
		/// </summary>
		const string DEFAULT_LOADTYPE_SETTING			= "CreateWavebankDialog::DefaultLoadType";
		const string DEFAULT_COMPRESSED_SETTING			= "CreateWavebankDialog::Compressed";
		const string DEFAULT_QUALITY_SETTING			= "CreateWavebankDialog::Quality";
		const string DEFAULT_OPTIMIZESAMPLERATE_SETTING	= "CreateWavebankDialog::OptimizeSampleRate";
		const string DEFAULT_MAKELOOPSAFE_SETTING		= "CreateWavebankDialog::MakeLoopSafe";
		const string DEFAULT_MAKESINGLEWAVEBANK_SETTING	= "CreateWavebankDialog::MakeSingleWavebank";
		const string DEFAULT_ISPLACEHOLDER_SETTING		= "CreateWavebankDialog::IsPlaceholder";
		const string DEFAULT_ISNOTDUCKING_SETTING		= "CreateWavebankDialog::IsNotDucking";
		const string DEFAULT_DOWNMIXTOMONO_SETTING		= "CreateWavebankDialog::DownmixToMono";

		#endregion

		#region Initialization

		/// <summary>
		/// The dialog keeps its own list, so later changes to the caller's list do not change which
		/// files are packed.
		/// </summary>
		private List<ResourceID> wavFileResourceIDs = new List<ResourceID>();

		public CreateWavebankDialog(List<ResourceID> wavFileResourceIDs)
		{
			this.wavFileResourceIDs.AddRange(wavFileResourceIDs);

			InitializeComponent();

			// This must be assigned before GetDefaultSettings, because setting a control there
			// fires its change handler, which writes through userSettings.
			userSettings = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

			GetDefaultSettings(userSettings.UserSettings);
		}

		/// <summary>
		/// For each option it reads the stored value into its control, and the control's change
		/// handler then stores that value again.
		/// </summary>
		void GetDefaultSettings(IUserSettings settings)
		{
			int loadType;
			settings.TryGetSetting<int>(DEFAULT_LOADTYPE_SETTING, out loadType);
			// The index selects one of the three dropdown entries: compressed in memory, expanded
			// in memory, or streamed.
			loadTypeDropDown.SelectedIndex		= loadType;

			int quality;
			// Quality is applied only when a stored value exists; otherwise the designer default
			// of 40 stays.
			if (settings.TryGetSetting<int>(DEFAULT_QUALITY_SETTING, out quality))
				qualityUpDown.Value = quality;
			
			bool compressed;
			settings.TryGetSetting<bool>(DEFAULT_COMPRESSED_SETTING, out compressed);
			// A change here also runs compressCheckBox_CheckedChanged, which enables the quality
			// box only while compression is on.
			compressCheckBox.Checked			= compressed;
			
			bool optimizeSampleRate;
			settings.TryGetSetting<bool>(DEFAULT_OPTIMIZESAMPLERATE_SETTING, out optimizeSampleRate);
			optimizeSampleRateCheckBox.Checked	= optimizeSampleRate;
			
			bool makeLoopSafe;
			settings.TryGetSetting<bool>(DEFAULT_MAKELOOPSAFE_SETTING, out makeLoopSafe);
			loopCheckBox.Checked				= makeLoopSafe;
			
			bool makeSingleWavebank;
			settings.TryGetSetting<bool>(DEFAULT_MAKESINGLEWAVEBANK_SETTING, out makeSingleWavebank);
			makeSingleWavebankCheckBox.Checked	= makeSingleWavebank;

			bool isPlaceholder;
			settings.TryGetSetting<bool>(DEFAULT_ISPLACEHOLDER_SETTING, out isPlaceholder);
			placeholderCheckBox.Checked			= isPlaceholder;
			
			bool isNotDucking;
			settings.TryGetSetting<bool>(DEFAULT_ISNOTDUCKING_SETTING, out isNotDucking);
			notDuckingCheckBox.Checked			= isNotDucking;
			
			bool downmix;
			settings.TryGetSetting<bool>(DEFAULT_DOWNMIXTOMONO_SETTING, out downmix);
			downmixToMonoCheckBox.Checked		= downmix;
		}

		#endregion

		#region Properties
		
		public string WavebankName
		{
			get 
			{
				return wavebankName;
			}
			set 
			{
				wavebankName				= value;
				// Setting the text box fires wavebankNameTextBox_TextChanged, which stores the
				// same text back into wavebankName.
				wavebankNameTextBox.Text	= wavebankName;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Backing value for WavebankName, kept equal to the text box by its TextChanged handler.
		/// </summary>
		private string wavebankName;
		private IUserSettingsService userSettings;

		#endregion

		#region Event Handlers

		private void loadTypeDropDown_SelectedIndexChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_LOADTYPE_SETTING, loadTypeDropDown.SelectedIndex);			
		}

		private void compressCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_COMPRESSED_SETTING, compressCheckBox.Checked);
			// Quality applies only to compressed output, so the box is disabled while compression
			// is off.
			qualityUpDown.Enabled = compressCheckBox.Checked;
		}

		private void optimizeSampleRateCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_OPTIMIZESAMPLERATE_SETTING, optimizeSampleRateCheckBox.Checked);
		}

		private void loopCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_MAKELOOPSAFE_SETTING, loopCheckBox.Checked);
		}

		private void wavebankNameTextBox_TextChanged(object sender, EventArgs e)
		{
			wavebankName = wavebankNameTextBox.Text;
		}

		private void makeSingleWavebankCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_MAKESINGLEWAVEBANK_SETTING, makeSingleWavebankCheckBox.Checked);	
		}

		private void qualityUpDown_ValueChanged(object sender, EventArgs e)
		{
			// The decimal value of the up-down control is stored as an int, matching the int read
			// in GetDefaultSettings.
			userSettings.UserSettings.SetUserSetting(DEFAULT_QUALITY_SETTING, (int)qualityUpDown.Value);
		}

		private void placeholderCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_ISPLACEHOLDER_SETTING, placeholderCheckBox.Checked);
		}

		private void notDuckingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_ISNOTDUCKING_SETTING, notDuckingCheckBox.Checked);
		}

		private void downmixToMonoCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			userSettings.UserSettings.SetUserSetting(DEFAULT_DOWNMIXTOMONO_SETTING, downmixToMonoCheckBox.Checked);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns false as soon as one wavebank fails to save; any wavebanks written before that
		/// stay on disk.
		/// </summary>
		public bool SaveWavebanks(string baseFolder)
		{
			// Make one large wavebank with all the files
			if (makeSingleWavebankCheckBox.Checked || wavFileResourceIDs.Count == 1)
			{
				WaveBankResource newWavebankResource = CreateNewWavebankResource();

				newWavebankResource.DefaultParameters.Files.AddRange(wavFileResourceIDs);

				// With a single file or the single-bank option, the output is the typed name plus
				// ".wavebank" in baseFolder.
				string	wavebankFilename	= Path.Combine(baseFolder, wavebankName + ".wavebank");

				if (SaveWavebank(wavebankFilename, newWavebankResource) == false)
					return false;
			}
			// Make one wavebank for each file
			else
			{
				int count = 0;

				// a '*' in the name marks a numbered filename pattern
				bool smartWavebankNames = wavebankName.Contains("*");

				// Each wave resource gets its own wavebank with the same packing settings.
				foreach (ResourceID wavFileResourceID in wavFileResourceIDs)
				{
					WaveBankResource newWavebankResource = CreateNewWavebankResource();

					newWavebankResource.DefaultParameters.Files.Add(wavFileResourceID);

					// A trailing backslash is added so that appending a file name gives a path
					// inside the folder; after the first pass the check does nothing.
					if (!baseFolder.EndsWith(@"\"))
						baseFolder += @"\";

					string wavebankFilename = baseFolder;
					if (!smartWavebankNames)
					{
						// check database for resource path
						string origfilename = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(wavFileResourceID);
						// The name comes from the source file, for example "door.wav" gives
						// "door.wavebank".
						wavebankFilename += string.Format("{0}.wavebank", Path.GetFileNameWithoutExtension(origfilename));
					}
					else
					{
						// fill the filename pattern with a running number
						wavebankFilename += string.Format("{0}.wavebank", string.Format(wavebankName.Replace("*", "{0:00}"), ++count));
					}
					if (!SaveWavebank(wavebankFilename, newWavebankResource))
						return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Builds a resource with an empty file list whose parameters mirror the current state of
		/// the controls.
		/// </summary>
		private WaveBankResource CreateNewWavebankResource()
		{
			WaveBankResource		newWavebankResource = new WaveBankResource();

			newWavebankResource.DefaultParameters.OptimizeSampleRate	= optimizeSampleRateCheckBox.Checked;
			newWavebankResource.DefaultParameters.MakeLoopSafe			= loopCheckBox.Checked	;
			newWavebankResource.DefaultParameters.Quality				= (int)qualityUpDown.Value;
			newWavebankResource.DefaultParameters.IsPlaceHolder			= placeholderCheckBox.Checked;
			newWavebankResource.DefaultParameters.IsNotDucking			= notDuckingCheckBox.Checked;
			newWavebankResource.DefaultParameters.DownMixToMono			= downmixToMonoCheckBox.Checked;

			switch (loadTypeDropDown.SelectedIndex)
			{
			case 0:
				newWavebankResource.DefaultParameters.LoadType			= WaveBankLoadType.WAVEBANK_COMPRESSEDRAM;
				break;
			
			case 1:
				newWavebankResource.DefaultParameters.LoadType			= WaveBankLoadType.WAVEBANK_RAM;
				break;
			
			case 2:
				newWavebankResource.DefaultParameters.LoadType			= WaveBankLoadType.WAVEBANK_STREAM;
				break;
			
			case 3:
				newWavebankResource.DefaultParameters.LoadType			= WaveBankLoadType.WAVEBANK_STREAMFROMMEMORY;
				break;
			}

			// A checked compress box selects the compressed format; otherwise the samples are
			// stored as PCM.
			newWavebankResource.DefaultParameters.Format				= compressCheckBox.Checked ? WaveBankFormat.WAVEBANK_FORMAT_COMPRESSED : WaveBankFormat.WAVEBANK_FORMAT_PCM;
			// A fresh list is set here so the caller fills a list that belongs to this resource
			// alone.
			newWavebankResource.DefaultParameters.Files					= new List<ResourceID>();

			return newWavebankResource;
		}

		/// <summary>
		/// Checks the parameters, checks the target location, then saves, reporting problems in an
		/// error dialog and returning false.
		/// </summary>
		private bool SaveWavebank(string wavebankFilename, WaveBankResource wavebankResource)
		{
			string reason;
			// The parameters are passed by ref, and a false result comes with a reason that is
			// shown to the user.
			if (WavebankUtils.CheckParameterConsistency(ref wavebankResource.DefaultParameters, out reason) == false)
			{
				Dialog.ShowError(this, "Cannot save inconsistent wavebank.\n"+reason);
				return false;
			}

			// The resource database turns the chosen path into a resource ID.
			ResourceID resourceID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(wavebankFilename);

			// Saving continues only when the path gives a non-empty ID under the "assembly"
			// protocol.
			if (resourceID.IsEmpty || resourceID.ProtocolName != "assembly")
			{
				Dialog.ShowError("Cannot save wavebank. No file name given or invalid location (must be in assembly).");
				return false;
			}
			
			// The auto source control box decides whether source control handling is done during
			// the save.
			return WavebankUtils.SaveWavebank(resourceID, wavebankResource, autoSourceControlCheckBox.Checked);
		}

		#endregion
	}
}
