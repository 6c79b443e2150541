using System;
using System.Collections.Generic;
using System.IO;
using Halfling.Audio;

namespace TankyTank
{
	/// <summary>
	/// Plays a taunt when a chat line is exactly the name of one of the sound files in the taunts
	/// folder (without extension, ignoring case and surrounding spaces).
	/// </summary>
	class Taunter
	{
		App app;

		/// <summary>
		/// File of each taunt by name; a sound is loaded the first time its taunt is played.
		/// </summary>
		Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, Sound> sounds = new Dictionary<string, Sound>(StringComparer.OrdinalIgnoreCase);

		public Taunter(App app, string folder)
		{
			this.app = app;

			// A missing folder simply means no taunts.
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					string name = Path.GetFileNameWithoutExtension(file);

					if (name != "" && !files.ContainsKey(name))
					{
						files.Add(name, file);
					}
				}
			}
		}

		/// <summary>
		/// Plays the taunt named by the text at the speech volume; any other text plays nothing.
		/// </summary>
		public void Play(string text)
		{
			if (text == null)
			{
				return;
			}

			string name = text.Trim();
			string file;

			if (!files.TryGetValue(name, out file))
			{
				return;
			}

			Sound sound;

			if (!sounds.TryGetValue(name, out sound))
			{
				sound = app.Squawker.CreateSound(file);
				sounds.Add(name, sound);
			}

			if (sound != null)
			{
				app.Squawker.Play(sound, Constants.GetVolumeFactor(app.Settings.SpeechVolume), 1, false);
			}
		}
	}
}
