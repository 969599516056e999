/*
 * Turns player input into note catches. Each serialized Key keeps a list of notes waiting on it,
 * and Press either catches the front note, ends an event state or reports a miss. Input arrives
 * two ways: collider events routed through Piano_Input to Piano_Action, and keyboard polling in
 * Update using key codes loaded from PlayerPrefs. Both paths end in Press or Release and raise the
 * static correct or incorrect events. Start must run Initialize first, because
 * FillNoteStaticFields passes Instance and per-key collider lookups to Note and SlideNote. Sound,
 * score and note emitters are reached through static fields that Piano reads but, apart from
 * animateInstance, never assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piano : MonoBehaviour
{
    private static Piano instance = null;
    public static Piano Instance
    {
        get
        {
            return instance;
        }
    }
    private bool initialized = false;
    public void Initialize()
    {
        if (initialized)
        {
            return;
        }
        if (Instance != null)
        {
            return;
        }
        instance = this;
        if (instance != null)
        {
            initialized = true;
        }
    }

    /// <summary>
    /// Per-key state. AddKeys sets keyNr to the array index and AssignKeyCodeToPianoKey sets
    /// keyCode. The notes list works as a queue: element 0 is the note that Press and Release act
    /// on.
    /// </summary>
    [Serializable]
    public class Key
    {
        public int id;
        public int keyNr;
        public KeyCode keyCode;

        public BrodcastCollider brodcastCollider;
        public Animation animation;
        public MeshRenderer mesh;
        public SpriteText charText;

        private bool pressed = false;   //Key Pressed or not
        private bool eventOn = false;   //Event On or not

        private List<Note> notes = new List<Note>();

        private static readonly string keyPressAnimation = "Press";

        /// <summary>
        /// Adding the same note twice throws, so each note is queued at most once per key.
        /// </summary>
        public void AddNote(Note note)
        {
            if (notes.Contains(note))
            {
                throw new UnityException("Piano.Key:" + '\n' +
                                         "notes.Contains( note )");
            }
            notes.Add(note);
        }

        /// <summary>
        /// Returns false when the note isn't queued, so callers can remove a note without checking
        /// first.
        /// </summary>
        public bool RemoveNote(Note note)
        {
            if (!notes.Contains(note))
            {
                return false;
            }
            notes.Remove(note);
            return true;
        }

        public bool IsPressed
        {
            get
            {
                return pressed;
            }
        }

        /// <summary>
        /// Plays the press clip forward and shakes the key's path, flagged as long when the front
        /// note is a LongNote. Returns true when the press did something: it caught the front note
        /// (also ending any active event), it hit while a slide note is moving, or it only ended an
        /// event. With no note, no moving slide and no event, it shakes the path once and returns
        /// false, which callers treat as a wrong press.
        /// </summary>
        public bool Press()
        {
            pressed = true;
            // Speed 1 plays the clip forwards, and Release sets -1 to run the same clip backwards.
            animation[keyPressAnimation].speed = 1;
            animation.Play(keyPressAnimation);

            if (notes.Count > 0)
            {
                if (notes[0] is LongNote)
                {
                    noteEmitterInstance.PlayPathShakeAnimation(keyNr, true);
                }
                else
                {
                    noteEmitterInstance.PlayPathShakeAnimation(keyNr, false);
                }
            }
            else if (SlideNote.Moving)
            {
                noteEmitterInstance.PlayPathShakeAnimation(keyNr, false);
            }

            // In this order, any queued note is caught whether or not an event is on. eventOn only
            // decides whether the event is switched off as well.
            if (notes.Count > 0 && !eventOn)
            {
                notes[0].Catch();
                return true;
            }
            else if (notes.Count > 0 && eventOn)
            {
                notes[0].Catch();
                SwitchEventOff();
                return true;
            }
            else if (notes.Count > 0 && SlideNote.Moving)
            {
                notes[0].Catch();
                return true;
            }
            else if (SlideNote.Moving)
            {
                return true;
            }
            else if (eventOn)
            {
                SwitchEventOff();
                return true;
            }
            noteEmitterInstance.PlayPathShakeAnimation(keyNr, false);
            return false;
        }

        /// <summary>
        /// Plays the press clip in reverse. Only a pressed key passes the release to its front note
        /// and removes that note from the queue, so a release without a matching press leaves the
        /// queue intact.
        /// </summary>
        public void Release()
        {
            animation[keyPressAnimation].speed = -1;
            animation.Play(keyPressAnimation);

            if (pressed && notes.Count > 0)
            {
                notes[0].Release();
                RemoveNote(notes[0]);
            }
            pressed = false;
        }

        /// <summary>
        /// Clears the pressed flag and drops the front note without calling that note's Release,
        /// then stops the path shake.
        /// </summary>
        public void MarkRelease()
        {
            pressed = false;
            if (notes.Count > 0)
            {
                RemoveNote(notes[0]);
                noteEmitterInstance.StopPathShakeAnimation(keyNr);
            }
        }

        /// <summary>
        /// Event mode hides the key's mesh. Switching on while already on, or off while already
        /// off, throws, so the calls must alternate.
        /// </summary>
        public void SwitchEventOn()
        {
            if (eventOn)
            {
                throw new UnityException("Piano.Key.eventOn");
            }
            eventOn = true;
            mesh.enabled = false;
        }

        public void SwitchEventOff()
        {
            if (!eventOn)
            {
                throw new UnityException("!Piano.Key.eventOn");
            }
            eventOn = false;
            mesh.enabled = true;
        }

        public bool EventOn
        {
            get
            {
                return eventOn;
            }
        }
    }

    public static SoundEffects soundEffectsInstance;
    public static ScoreEmitter scoreEmitterInstance;
    public static NoteEmitter noteEmitterInstance;
    public static Animate animateInstance;

    public Key[] keys;

    public delegate void KeyPressedCorrectlyEventHandler();
    public static event KeyPressedCorrectlyEventHandler KeyPressedCorrectly;

    public delegate void KeyPressedIncorrectlyEventHandler();
    public static event KeyPressedIncorrectlyEventHandler KeyPressedIncorrectly;

    public delegate void KeyKeyCodeInvokeEventHandler(int keyNr);
    public event KeyKeyCodeInvokeEventHandler KeyKeyCodeInvoke;

    /// <summary>
    /// These events are static and outlive any single Piano. Clearing them here drops handlers
    /// registered before this object woke.
    /// </summary>
    private void Awake()
    {
        KeyPressedCorrectly = null;
        KeyPressedIncorrectly = null;
    }

    /// <summary>
    /// Order matters. Initialize sets instance before FillNoteStaticFields copies it to Note, and
    /// AddKeys sets each keyNr.
    /// </summary>
    private void Start()
    {
        Initialize();
        AddKeys();
        FillNoteStaticFields();
        AssignKeyCodeToPianoKey();
        animateInstance = Animate.Instance;
    }

    /// <summary>
    /// Both dictionaries are keyed by a key's collider: one maps it to the key index, the other to
    /// its world position captured at this moment. Add throws if two keys share a collider.
    /// </summary>
    private void FillNoteStaticFields()
    {
        Note.pianoInstance = instance;
        SlideNote.pianoKeysBrodcastColliderDict = new Dictionary<BrodcastCollider, int>();
        SlideNote.pianoKeysPositionDict = new Dictionary<BrodcastCollider, Vector3>();
        for (int a = 0; a < keys.Length; a++)
        {
            SlideNote.pianoKeysBrodcastColliderDict.Add(keys[a].brodcastCollider, a);
            SlideNote.pianoKeysPositionDict.Add(keys[a].brodcastCollider, keys[a].brodcastCollider.transform.position);
        }
    }

    private void AddKeys()
    {
        for (int a = 0; a < keys.Length; a++)
        {
            keys[a].brodcastCollider.Input += Piano_Input;
            keys[a].keyNr = a;
        }
    }

    /// <summary>
    /// Reads the ASCII codes stored under PianoInput as '|'-separated integers, using the default
    /// list when none is stored. Each code is cast to KeyCode, whose letter values equal lowercase
    /// ASCII, and the key's label shows that character upper-cased. Entries are read by key index,
    /// so the list needs at least as many entries as there are keys.
    /// </summary>
    private void AssignKeyCodeToPianoKey()
    {
        int[] asciiCode = Array.ConvertAll(PlayerPrefs.GetString("PianoInput", "97|119|115|101|100|114|102").Split(new char[] { '|' }),
                                           delegate(string element) { return Convert.ToInt32(element); }
                                           );
        for (int a = 0; a < keys.Length; a++)
        {
            keys[a].keyCode = (KeyCode)asciiCode[a];
            keys[a].charText.Text = ((char)asciiCode[a]).ToString().ToUpper();
        }
    }

    /// <summary>
    /// Finds the key that owns the collider by linear search. Input from a collider that belongs to
    /// no key is ignored.
    /// </summary>
    private void Piano_Input(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        for (int a = 0; a < keys.Length; a++)
        {
            if (keys[a].brodcastCollider.Equals(brodcastCollider))
            {
                Piano_Action(inputPhase, a);
                break;
            }
        }
    }

    /// <summary>
    /// Began and focus-on both count as a press, and ended and focus-off both count as a release.
    /// Unlike the keyboard path in Update, this path doesn't check IsPressed and doesn't raise
    /// KeyKeyCodeInvoke.
    /// </summary>
    public void Piano_Action(InputPhase inputPhase, int keyNr)
    {
        switch (inputPhase)
        {
            case InputPhase.InputBegan:
            case InputPhase.InputFocusOn:
                {
                    // Presses outside the Play state are dropped, but the release case below still
                    // runs whatever the state.
                    if (NoteEmitter.gameUIInstance.gameState != GameGUI.GameState.Play)
                    {
                        return;
                    }
                    if (!keys[keyNr].Press())
                    {
                        // A wrong press plays the fake sound for that key and resets the score
                        // multiplier before KeyPressedIncorrectly fires.
                        soundEffectsInstance.PlayFakeSound(keyNr);

                        scoreEmitterInstance.ResetMultiplier();

                        //Invoke the event
                        if (KeyPressedIncorrectly != null)
                        {
                            KeyPressedIncorrectly();
                        }
                    }
                    else
                    {
                        //Invoke the event
                        if (KeyPressedCorrectly != null)
                        {
                            KeyPressedCorrectly();
                        }
                    }
                }
                break;
            case InputPhase.InputEnded:
            case InputPhase.InputFocusOff:
                {
                    noteEmitterInstance.StopPathShakeAnimation(keyNr);
                    keys[keyNr].Release();
                }
                break;
        }
    }

    private void Update()
    {
        // Developer-only shortcuts. F1 toggles the note bot. F2 switches the time scale between 1
        // and 10, treating any scale below 9 as normal.
        if (SceneLoader.isDeveloper)
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                NoteEmitter.Instance.enableBot = !NoteEmitter.Instance.enableBot;
            }
            if (Input.GetKeyDown(KeyCode.F2))
            {
                if (Time.timeScale < 9)
                {
                    Time.timeScale = 10;
                }
                else
                {
                    Time.timeScale = 1;
                }
            }
        }

        // Keyboard polling. A key-down is ignored while the key is already pressed, and a key-up
        // stops the path shake and releases the key.
        for (int a = 0; a < keys.Length; a++)
        {
            if (Input.GetKeyDown(keys[a].keyCode) && !keys[a].IsPressed)
            {
                // This returns from Update itself, so outside Play the remaining keys, including
                // their key-up checks, are skipped for this frame.
                if (NoteEmitter.gameUIInstance.gameState != GameGUI.GameState.Play)
                {
                    return;
                }
                if (!keys[a].Press())
                {
                    soundEffectsInstance.PlayFakeSound(a);

                    scoreEmitterInstance.ResetMultiplier();

                    //Invoke the event
                    if (KeyPressedIncorrectly != null)
                    {
                        KeyPressedIncorrectly();
                    }
                }
                else
                {
                    // KeyKeyCodeInvoke is an instance event and fires only for keyboard presses
                    // that Press accepted.
                    if (KeyKeyCodeInvoke != null)
                    {
                        KeyKeyCodeInvoke(a);
                    }

                    //Invoke the event
                    if (KeyPressedCorrectly != null)
                    {
                        KeyPressedCorrectly();
                    }
                }
            }
            else if (Input.GetKeyUp(keys[a].keyCode))
            {
                noteEmitterInstance.StopPathShakeAnimation(a);
                keys[a].Release();
            }
        }
    }
}
