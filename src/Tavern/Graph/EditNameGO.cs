using System;
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;

namespace Tavern.Graph
{
	/// <summary>
	/// The dialog that names a hero by hand; GraphGO fills the fields and takes the name in Callback.
	/// </summary>
	public class EditNameGO : MonoBehaviour
	{
		public int HeroID;
		public string DefaultName;
		public CommonAudioSource Audio;
		public Action<string> Callback;
		public InputField NameInput;
		public HeroIcon Hero;

		void Start()
		{
			Hero.HeroID = HeroID;
			NameInput.text = DefaultName;
		}

		public void OnOKClick()
		{
			// An empty name is ignored without feedback.
			if (NameInput.text.Length == 0)
			{
				return;
			}
			Callback(NameInput.text);
			// GraphGO may pass no Audio.
			if (Audio != null)
			{
				Audio.PlayOK();
			}
		}
	}
}
