/*
 * Runs a stage's versus screen: first the stage intro movie, then a keyframed sequence that slides
 * the two figures in, pops up the VS and song title, plays sounds and loads the level selector.
 * Start hides all children, moves the figures off their final positions, zeroes the scales, builds
 * the sequence and schedules PlayMovie after 0.5 s. PlayAnimation starts the sequence. It is
 * reached through TexturePlayback's FinishedPlaying event, or 0.5 s after StopMovie when Space
 * skips the movie. playingMovie keeps PlayMovie and StopMovie from acting twice.
 */
using UnityEngine;

public class VersusAnimation : MonoBehaviour {
	public string stageToLoadName;
	public string stageIntroName;
	
	public Transform	frederic;
	public Transform	opponent;
	public Transform	vs;
	public Transform 	songTitle;
	
	public AudioSource audioSource;
	public AudioClip announcement;
	public AudioClip sfx;
	
	private float fredericStartLPosX = 0f;
	private float opponentStartLPosX = 0f;
	private float fredericEndLPosX	 = 0f;
	private float opponentEndLPosX	 = 0f;
	public float startAnimationDelayTime = 1f;
	public float figureAnimationTime	 = 0.5f;
	public float vsAnimationTime		 = 0.5f;
	public float songTitleAnimationTime  = 0.5f;
	
	public Material fadePlaneMaterial;
	
	private SequenceKeyFrame seqKeyFrame;
	
	// Use this for initialization
	private void Start () {
		// The plane starts fully opaque black for the sequence's opening fade.
		fadePlaneMaterial.color = new Color(0, 0, 0, 1);
		// Children stay hidden during the movie and are shown again in PlayAnimation.
		for (int  i = 0; i < transform.childCount; ++ i) {
			transform.GetChild(i).gameObject.SetActiveRecursively(false);
		}
		
		// The editor positions are where the slide-in ends.
		fredericEndLPosX = frederic.localPosition.x;
		opponentEndLPosX = opponent.localPosition.x;
		

		Vector3 vec = frederic.localPosition;
		Sprite sprite = frederic.GetComponent(typeof(Sprite)) as Sprite;
		// Frederic starts one sprite width to the left, computed as texture rect width ×
		// sizePercent × absolute world X scale; the opponent starts the same distance to the
		// right.
		vec.x -= sprite.frame.textureRect.width*sprite.sizePercent*Mathf.Abs(sprite.transform.lossyScale.x);
		frederic.localPosition = vec;
		
		vec = opponent.localPosition;
		sprite = opponent.GetComponent(typeof(Sprite)) as Sprite;
		vec.x += sprite.frame.textureRect.width*sprite.sizePercent*Mathf.Abs(sprite.transform.lossyScale.x);
		opponent.localPosition = vec;
		// VS starts at zero size and the song title at zero width; the sequence scales both back
		// to 1.
		Vector3 vsScale = new Vector3(0, 0, 1);
		vs.localScale = vsScale; 
		Vector3 songTitleScale = new Vector3(0, 1, 1);
		songTitle.localScale = songTitleScale;
		
		// Keyframes 0 to 11: fade, start delay, then a sound before each figure slides in. VS
		// scales on both axes together with a sound, then comes the song title, then the
		// announcement, and after its length LoadStage.
		seqKeyFrame =
			new SequenceKeyFrame(
				0, new IAnimateKeyFrame[] {new FadeInKeyFrame(0, fadePlaneMaterial, 0, 1, Ease.Linear),
				new DelayKeyframe(1, startAnimationDelayTime), 
				new InvokeDelagate(2, new AnimateInvokeHandler(PlaySFX), null), //sound, animate
				new MoveToLocalX(3, frederic, fredericEndLPosX, figureAnimationTime, Ease.Linear),
				new InvokeDelagate(4, new AnimateInvokeHandler(PlaySFX), null), //sound, animate
				new MoveToLocalX(5, opponent, opponentEndLPosX, figureAnimationTime, Ease.Linear),
				new SimultaneousKeyFrame(6, new IAnimateKeyFrame [] {
					new InvokeDelagate(0, new AnimateInvokeHandler(PlaySFX), null), //sound, animate
					new ScaleToLocalX(1, vs, 1f, vsAnimationTime, Ease.EaseOutBounce),
					new ScaleToLocalY(2, vs, 1f, vsAnimationTime, Ease.EaseOutBounce)
					}),
				new InvokeDelagate(7, new AnimateInvokeHandler(PlaySFX), null), //sound, animate
				new ScaleToLocalX(8, songTitle, 1f, songTitleAnimationTime, Ease.EaseOutBounce),
				new InvokeDelagate(9, new AnimateInvokeHandler(PlayFightAnnouncement), null), //sound, animate
				new DelayKeyframe(10, announcement.length),
				new InvokeDelagate(11, new AnimateInvokeHandler(LoadStage), null)
				}
			);
		
		Invoke("PlayMovie", 0.5f);
	}
	
	private bool playingMovie;
	private void PlayMovie() {
		if (playingMovie) {
			return;
		}
		playingMovie = true;
		// Marks this stage's intro movie as unlocked the first time it plays.
		if (PlayerPrefs.GetInt(stageToLoadName + "UnlockedMovies", 0) == 0) {
			PlayerPrefs.SetInt(stageToLoadName + "UnlockedMovies", 1);
		}
		// Subscribed before playback starts, so the movie's natural end triggers the sequence.
		TexturePlayback.Instance.FinishedPlaying += PlayAnimation;
		TexturePlayback.Instance.PlayMovie(stageIntroName);
	}
	
	private void StopMovie() {
		
		if (!playingMovie) {
			return;
		}
		playingMovie = false;
		TexturePlayback.Instance.StopMovie();
		// StopMovie does not raise FinishedPlaying, so the handler is removed and the sequence is
		// scheduled directly.
		TexturePlayback.Instance.FinishedPlaying -= PlayAnimation;
		Invoke("PlayAnimation", 0.5f);
	}
	
	private void PlayAnimation() {
		// The movie is over, however it ended, so Space no longer skips it.
		playingMovie = false;
		for (int  i = 0; i < transform.childCount; ++ i) {
			transform.GetChild(i).gameObject.SetActiveRecursively(true);
		}		
		Animate.Instance.StartKeyFrame(seqKeyFrame);
	}
	
	private void PlaySFX(int id, object param) {
		if (sfx != null) {
			audioSource.PlayOneShot(sfx);
		}
	}
	
	private void PlayFightAnnouncement(int id, object param) {
		if (announcement != null) {
			audioSource.PlayOneShot(announcement);
		}
	}
	
	private void LoadStage(int id, object param) {
		// Stores the next scene's index for the level selector; from scene 2 this stores 3.
		PlayerPrefs.SetInt("SceneToLoad", Application.loadedLevel + 1);
		Application.LoadLevel((int)Enums.Index.LevelSelector);
	}
	
	private void LateUpdate() {
		// Space skips the movie only while it is playing.
		if (playingMovie && Input.GetKeyDown(KeyCode.Space)) {
			StopMovie();
		}
	}
}
