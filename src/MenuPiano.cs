/*
 * Lets the player rebind the menu piano's keys to letters and keeps the bindings in PlayerPrefs as
 * '|'-separated key codes. Clicking a key presses it and stops listening to every key. The next
 * single letter typed is taken from whichever other key had it and given to the pressed key, while
 * Escape restores the pressed key's label; either way the key is released and listening resumes.
 * Each letter a to z not bound to a key is handed to BonusNote.keyCodeList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class MenuPiano : MonoBehaviour
{
	/// <summary>
	/// Fallback bindings used when nothing has been saved.
	/// </summary>
	private const string defaultInput = "97|119|115|101|100|114|102";

	bool initialized;
	private static MenuPiano instance = null;
	public static MenuPiano Instance { get { return instance; } }
	
	public void Initialize() { if (initialized) return; if (Instance != null) return; instance = this; if (instance != null) { initialized = true; } }

	void Start()
	{
		// The keys array must already be filled, and the saved list needs at least keys.Length
		// entries.
		LoadInput();

		Initialize();
		ConnectKeysEvents();
	}

    [Serializable]
	public class Key
	{
		private readonly static string keyPressAnimation = "Press";
		
		private readonly static string keyBlurOnAnimation = "BlurOn";
		
		private readonly static string keyBlurOffAnimation = "BlurOff";

		private bool pressed;

		public bool IsPressed
		{
			get { return pressed; }
		}

		public bool EqualsKeyCode(int charNr)
		{
			// The pressed key is the one being rebound, so it never gives up its letter here; a
			// match clears the label and sets keyCode to 0.
			if (pressed)
				return false;
			if ((int)keyCode == charNr)
			{
				charText.Text = string.Empty;
				keyCode = 0;
				return true;
			}
			return false;
		}
		
		public KeyCode keyCode;
		
		public SpriteText charText;
		
		public BrodcastCollider brodcastCollider;
		
		public Animation animation;
		
		public Animation blurAnimation;
		
		public bool SetKeyCode(int charNr, bool force)
		{
			// Without force, only the pressed key accepts a code, which is how Update finds the
			// key being rebound.
			if (!force && !pressed)
				return false;
			keyCode = (KeyCode)charNr;
			charText.Text = ((char)charNr).ToString().ToUpper();
			return true;
		}
		
		public bool Revert()
		{
			if (!pressed)
				return false;
			if ((int)keyCode != 0)
			{
				// Restores the label from the KeyCode name, e.g. KeyCode.A shows 'A'; a code of 0
				// leaves the label empty.
				charText.Text = keyCode.ToString();
			}
			return true;
		}
		
		public void Press()
		{
			if (pressed)
				return;
			pressed = true;
			charText.Text = string.Empty;
			animation[keyPressAnimation].speed = 1;
			animation.Play(keyPressAnimation);
			
			blurAnimation.Play(keyBlurOnAnimation);
		}
		
		public void Release()
		{
			if (!pressed)
				return;
			pressed = false;
			// Speed -1 plays the press clip backwards to lift the key.
			animation[keyPressAnimation].speed = -1;
			animation.Play(keyPressAnimation);

			blurAnimation.Play(keyBlurOffAnimation);
		}
	}

	public MenuPiano.Key[] keys;

	private bool waitingForInput;

	private void ConnectKeysEvents()
	{
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i].brodcastCollider.Input += Piano_Input;
		}
	}
	
	private void DisconnectKeysEvents()
	{
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i].brodcastCollider.Input -= Piano_Input;
		}
	}
	
	private void Piano_Input(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{
		if (inputPhase != InputPhase.Pressed)
			return;

		for (int i = 0; i < keys.Length; i++)
		{
			if (keys[i].brodcastCollider.Equals(brodcastCollider))
			{
				// Unhooking every key stops another click from starting a second rebind until
				// Update reconnects them.
				DisconnectKeysEvents();
				keys[i].Press();
				waitingForInput = true;
				return;
			}
		}
	}

	public void SaveInput()
	{
		string input = string.Empty;
		for (int i = 0; i < keys.Length; i++ )
		{
			// An unbound key, with code 0, is saved as 0.
			input += (int)keys[i].keyCode;
			if (i < keys.Length - 1)
			{
				input += "|";
			}
		}
		PlayerPrefs.SetString("PianoInput", input);

		// The saved string is read back and parsed so that the bonus letters match the new
		// bindings.
		AllocateBonusNoteKeyCodes(
			PlayerPrefs.GetString("PianoInput", defaultInput)
			.Split(new char[] { '|' }).ToList().ConvertAll<int>(element => Convert.ToInt32(element)));
	}
	
	public void LoadInput()
	{
		List<int> inputInts = PlayerPrefs.GetString("PianoInput", defaultInput)
			.Split(new char[] { '|' }).ToList().ConvertAll<int>(element => Convert.ToInt32(element));

		for (int i = 0; i < keys.Length; i++ )
		{
			// force bypasses the pressed check, so every key receives its saved code.
			keys[i].SetKeyCode(inputInts[i], true);
		}
		AllocateBonusNoteKeyCodes(inputInts);
	}

	public void AllocateBonusNoteKeyCodes(List<int> keyCodeValues)
	{
		if (BonusNote.keyCodeList == null)
		{
			BonusNote.keyCodeList = new List<KeyCode>();
		}
		else
		{
			BonusNote.keyCodeList.Clear();
		}
		
		// With seven distinct letters bound, 19 remain for bonus notes.
		for (int i = 97; i <= 122; i++) // a-z
		{
			if (!keyCodeValues.Contains(i))
			{
				BonusNote.keyCodeList.Add((KeyCode)i);
			}
		}
	}

	private void Update()
	{
		if (!waitingForInput)
			return;

		// Only frames with exactly one typed character are considered, and only lowercase a to z
		// is accepted.
		if(Input.inputString.Length == 1)
		{
			if (Input.inputString[0] >= 'a' && Input.inputString[0] <= 'z')
			{
				waitingForInput = false;
				// Takes the letter off the first other key that has it, so no two keys share a
				// letter.
				for (int i = 0; i < keys.Length; i++)
				{
					if (keys[i].EqualsKeyCode((int)Input.inputString[0]))
						break;
				}
				for (int i = 0; i < keys.Length; i++)
				{
					if (keys[i].SetKeyCode((int)Input.inputString[0], false))
					{
						keys[i].Release();
						ConnectKeysEvents();
						return;
					}
				}
			}
		}
		else if (Input.GetKey(KeyCode.Escape))
		{
			waitingForInput = false;
			// Escape cancels the rebind: the pressed key keeps its old code and gets its label
			// back.
			for (int i = 0; i < keys.Length; i++)
			{
				if (keys[i].Revert())
				{
					keys[i].Release();
					ConnectKeysEvents();
					return;
				}
			}
		}
	}
}
