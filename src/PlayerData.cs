using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static renrovan.RenderSettings;

/// <summary>
/// instantiate single instance of this as a singleton across all scenes. handles player data.
/// </summary>
public class PlayerData : MonoBehaviour {
	// delays to allow changes to accumulate before saving to prefs
	private const float _saveDelayEditor = .5f;
	private const float _saveDelay = 5.0f;
	private float saveDelay { 
		get {
			return Application.isEditor ? _saveDelayEditor : _saveDelay;
		}
	}
	private const float autoSaveFrequency = 120f; // two mins
	private bool delayedSaveInProgress = false;
		
	// number used to cypher and decypher playerprefs data
	private const int cypherOffset = 72;
	
	private static PlayerData _instance;
	public static PlayerData instance {
		get { return _instance; }
	}

	// player data struct holds info about player progress
	#region delegates and events
	// broadcasts data changed
	public delegate void Broadcast();
	public static event Broadcast Event_PlayerData_StatsChanged;
	public static event Broadcast Event_PlayerData_ChallengeDataChanged;    // a challenge level's data has changed
	public static event Broadcast Event_PlayerData_UnlockLineChanged;       // unlock line offset or rage quit state has changed
	public static event Broadcast Event_PlayerData_StoryDataChanged;        // story data record changed
	public static event Broadcast Event_PlayerData_CutsceneReplayDataChanged;	// replay data record changed
	public static event Broadcast Event_PlayerData_FileAndTalkDataChanged;	// the player's collected/used/talked data changed
	public static event Broadcast Event_PlayerData_SettingsChanged;         // settings data record changed
	public static event Broadcast Event_PlayerData_LanguageChanged;         // language settings data record changed
	public static event Broadcast Event_PlayerData_RenderConfigChanged;     // renderconfig settings data record changed
	public static event Broadcast Event_PlayerData_PlayerStarAwarded;       // awarded a star

	public delegate void BroadcastInt(int i);
	public static event BroadcastInt Event_PlayerData_PlayerStarAwardedForChallenge; // id for challenge star awarded in
	public static event BroadcastInt Event_PlayerData_PlayerCompletedChallenge; // completed challenge by winning the race in given mode (sadly this will record free roam/endless as a completed challenge...)
	public static event BroadcastInt Event_PlayerData_FileCollected;            // index of file
    public static event BroadcastInt Event_PlayerData_FileUsed;                 // index of file
	public static event BroadcastInt Event_PlayerData_FileContentUsed;			// ContentIndex of file (this is the decoupled place the value will be in the array regardless of bank ordering)
    public static event BroadcastInt Event_PlayerData_TalkUsed;                 // index of spokesperson
	#endregion

	#region vars
	private string PlayerDataVersion;
	private string SettingsVersion;
	
	private PlayerStats playerStats;

	// challenge data - if not present for a relevant level - 0 stars, 0 time
	private ChallengeDataRecord[] challengeData;
	private bool challengeDataDirty {
		get {
			foreach( ChallengeDataRecord d in challengeData )
				if( d.dirty )
					return true;
			return false;
		}
		set {
			for( int i=0; i<challengeData.Length; ++i )
				challengeData[i].dirty = value;
		}
	}
	
	// chapter info struct instance
	private UnlockLineInfo unlockLineInfo;
	// story data struct instance tracks the player story progress
	private StoryData storyData;
	// cutscene replay struct instance - tracks which cutscenes can be replayed
	private CutsceneReplayInfo cutsceneReplayInfo;
	
	private const int maxFiles = 16;
	private const int maxTalks = 32;
	private FileAndTalkInfo fileAndTalkInfo;
	
	// settings struct instance
	public struct Settings {
		private string _language;			// language settings
		private float _sfxVolume;			// sound effect volume setting percentage
		private float _musicVolume;			// music volume percentage
		private float _renderScale;			// 25% 50% 100%
		private BitArray _renderQuality;	// 4 bools for each quality setting

		private bool _disableRenderFX;
		private bool _useGameServices;
		private bool _gameServicesAutoConnectAttempted;
		private bool _androidSupressRateUs;
		private bool _supressGoodPerformanceRateUs;
		
		public bool dirty;
		
		// Accessors
		public string language {
			get { return _language; }
			set {
				if( value != _language )
					dirty = true;
				_language = value;
			}
		}
		public float sfxVolume {
			get { return _sfxVolume; }
			set {
				value = Mathf.Clamp01( value );
				if( value != _sfxVolume )
					dirty = true;
				_sfxVolume = value;
			}
		}
		public float musicVolume {
			get { return _musicVolume; }
			set {
				value = Mathf.Clamp01( value );
				if( value != _musicVolume )
					dirty = true;
				_musicVolume = value;
			}
		}
		public float renderScale {
			get { return _renderScale; }
			set {
				value = Mathf.Clamp01( value );
				if( value != _renderScale )
					dirty = true;
				_renderScale = value;
			}
		}
		public BitArray renderQuality {
			get {
				return _renderQuality;
			}
			set {
				if( !CompareBitarrays( value, _renderQuality ) )
					dirty = true;
				else
					Debug.Log("supplied replay data is identical");
				_renderQuality = value;
			}
		}
		public bool disableRenderFX {
			get { return _disableRenderFX; }
			set {
				if( _disableRenderFX != value ){
					_disableRenderFX = value;
					dirty = true;
				}
			}
		}
		public bool useGameServices {
			get { return _useGameServices; }
			set {
				if( _useGameServices != value ){
					_useGameServices = value;
					dirty = true;
				}
			}
		}
		public bool gameServicesAutoConnectAttempted {
			get { return _gameServicesAutoConnectAttempted; }
			set {
				if( _gameServicesAutoConnectAttempted != value ){
					_gameServicesAutoConnectAttempted = value;
					dirty = true;
				}
			}
		}
		public bool androidSupressRateUs {
			get { return _androidSupressRateUs; }
			set {
				if( _androidSupressRateUs != value ){
					_androidSupressRateUs = value;
					dirty = true;
				}
			}
		}
		public bool supressGoodPerformanceRateUs {
			get { return _supressGoodPerformanceRateUs; }
			set {
				if( _supressGoodPerformanceRateUs != value ){
					_supressGoodPerformanceRateUs = value;
					dirty = true;
				}
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public void Init () {
			// do not write to properties within a constructor, otherwise they will get equated and incorrectly
			_language = null;
			_sfxVolume = 1f;
			_musicVolume = 1f;
			_renderScale = -1f;
			_renderQuality = null;
			_disableRenderFX = false;
			_useGameServices = false;
			_gameServicesAutoConnectAttempted = false;
			_androidSupressRateUs = false;
			_supressGoodPerformanceRateUs = false;
		}
		
	}
	private Settings settings;

	private bool disableSaving = false; // used to stop any subsequent saves happening if the player deletes the data
	#endregion
	
	/// <summary>
	/// Singleton Enforcement
	/// </summary>
	void Awake() {
		// enforce singleton
		if( _instance != null )
			Debug.LogError("there's more than one instance of this singleton!!");
		_instance = this;

		Init();

		// add sessions every boot
		playerStats.sessions += 1;
		
		// subscribe events
		Event_PlayerData_ChallengeDataChanged += OnPlayerDataDirty;
		Event_PlayerData_UnlockLineChanged += OnPlayerDataDirty;
		Event_PlayerData_StoryDataChanged += OnPlayerDataDirty;
		Event_PlayerData_CutsceneReplayDataChanged += OnPlayerDataDirty;
		Event_PlayerData_FileAndTalkDataChanged += OnPlayerDataDirty;
		
		Event_PlayerData_SettingsChanged += OnSettingsDirty;
		Event_PlayerData_RenderConfigChanged += OnSettingsDirty;

		Event_PlayerData_PlayerStarAwardedForChallenge += AddUnlockLineUnhandledAwardedStar;
	}
	
	/// <summary>
	/// Initialisation
	/// </summary>
	void Init() {
		PlayerDataVersion = null;
		SettingsVersion = null;

		playerStats = new PlayerStats();
		playerStats.Init();

		// Every record in challengeData is indexed by challenge row position, and the code expects
		// each row's _Id to equal its position; a mismatch is only logged, so records could end up
		// saved under a different id.
		challengeData = new ChallengeDataRecord[ GameManager.instance.challenges.Rows.Count ];
		// ChallengeDataRecord is a struct, so this foreach calls Init on a copy and the array
		// elements keep their default id of 0 until the loop below sets them.
		foreach( ChallengeDataRecord d in challengeData )
			d.Init();
		for( int i=0; i<GameManager.instance.challenges.Rows.Count; ++i ){
			Google2u.ChallengesRow row = GameManager.instance.challenges.Rows[i];
			if( i != row._Id ){ // error check
				Debug.LogError( "Error in challenge data ID order! They should be sequential! id = " + row._Id );
			}
			// calculate how many stars are available
			int availableStars = 0;
			// Level rows get 1 to 3 stars depending on which pass times are set. For example,
			// _PassTime2 = 40 and _PassTime3 = 0 gives 2 stars. Rows with no scene name, and row
			// 99, get 0 stars and so never count toward the totals.
			if( row._SceneName != String.Empty && i != 99 )		// level row has a scene name, and not the final results row
				availableStars = row._PassTime3 != 0 ? 3 : row._PassTime2 != 0 ? 2 : 1;
			challengeData[ i ].id = row._Id;
			challengeData[ i ].starsAvailable = availableStars;
		}
		
		unlockLineInfo = new UnlockLineInfo();
		unlockLineInfo.Init();

		storyData = new StoryData();
		storyData.Init();

		cutsceneReplayInfo = new CutsceneReplayInfo();
		cutsceneReplayInfo.Init();
		
		fileAndTalkInfo = new FileAndTalkInfo();
		fileAndTalkInfo.Init();
		
		settings = new Settings();
		settings.Init();
		
		// Loading has to run after every struct has its defaults, because the loaders merge saved
		// values into those defaults instead of replacing them.
		UpdatePlayerData( LoadPlayerData() );
		
		UpdateSettings( LoadSettings() );
	}
	
	void Start () {
		StartCoroutine( AutoSave() );
	}
	IEnumerator AutoSave() {
		while( true ){
			// The interval is measured in real time, so pausing the game or changing timeScale
			// does not stretch the time between autosaves.
			yield return new WaitForSecondsRealtime( autoSaveFrequency );
			// we don't want to auto save whilst the player is in the middle of a race!
			// wait for the race to end
			while( GameManager.instance.GetGameState() == GameManager.GameState.InGame ){
				if( GameManager.instance.verboseLogPlayerData )
					Debug.Log( "<color=cyan>Delaying AUTO SAVE because we're ingame - at: " + Time.unscaledTime + "</color>" );
				yield return new WaitForSecondsRealtime( _saveDelay );
			}
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( "<color=cyan>Initiating AUTO SAVE at: " + Time.unscaledTime + "</color>" );
			// Yielding on the save coroutine means the next autosave interval only starts once
			// this save has finished. If a delayed save is already pending, it returns at once.
			yield return StartCoroutine( InitDelayedPlayerDataSave() );

		}
	}

	/// <summary>
	/// Disables the saving of data to prefs. Do this when the user attempts to play with save game disabled
	/// subsequent saves could otherwise overwrite the stored data
	/// </summary>
	public void DisableSaving(){ disableSaving = true; }
	
	/// <summary>
	/// compares to bitarrays to determine if they are identical - truncates data if uneven length
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns></returns>
	private static bool CompareBitarrays( BitArray a, BitArray b ){
		// A null on either side counts as different, so the first assignment over a null field
		// always marks the data dirty.
		if( a == null || b == null )
			return false;
		// CopyTo into an int[] needs one int for every 32 bits, rounded up. For example, 33 bits
		// need 2 ints. Unused high bits are zero, so arrays of different lengths compare equal
		// when their set bits match.
		int[] arrayA = new int[(int)Mathf.Ceil( a.Count/32f )];
		a.CopyTo( arrayA, 0 );
		int[] arrayB = new int[(int)Mathf.Ceil( b.Count/32f )];
		b.CopyTo( arrayB, 0 );

		if( arrayA.SequenceEqual( arrayB ) )
			return true;
		return false;
	}
	
	
	void OnPlayerDataDirty(){
		// start save coroutine
		if( challengeDataDirty || unlockLineInfo.dirty || 
			storyData.dirty || cutsceneReplayInfo.dirty || fileAndTalkInfo.dirty ){
			StartCoroutine( InitDelayedPlayerDataSave() );
			// The flags are cleared at the end of this frame, after every handler for the same
			// change has read them. The delayed save that follows still writes all the data,
			// because SavePlayerData does not check the flags.
			StartCoroutine( ClearDirtyFlags() );
		}
	}
	/// <summary>
	/// Passing now=true clears the flags without waiting. The save uses this right after it writes.
	/// </summary>
	IEnumerator ClearDirtyFlags( bool now = false ){
		if( !now )
			yield return new WaitForEndOfFrame();
		challengeDataDirty = false;
		unlockLineInfo.dirty = false;
		storyData.dirty = false;
		cutsceneReplayInfo.dirty = false;
		fileAndTalkInfo.dirty = false;
	}
	void OnSettingsDirty(){
		// commit the settings immediately - doesn't impact on game performance
		if( settings.dirty ){
			SaveSettings();
			settings.dirty = false;
		}
	}
	
	/// <summary>
	/// Starts a coroutine to save player data out to prefs after a delay, if one is not underway
	/// </summary>
	IEnumerator InitDelayedPlayerDataSave() {
		// prevent more coroutines happening whilst waiting - makes data updates atomic by allowing data
		// to be changed without update multiple times for multiple value changes by the player
		if( delayedSaveInProgress ){
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( "<color=cyan>Delayed Save already initiated: " + Time.unscaledTime + ". Yielding.</color>" );
			yield break;
		}
		
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "<color=cyan>Delayed Save initiated at: " + Time.unscaledTime + "</color>" );
		delayedSaveInProgress = true;
		
		// wait a bit for subsequent calls to accumulate
		yield return new WaitForSecondsRealtime( saveDelay );
		
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "<color=cyan>Executing delayed save at: " + Time.unscaledTime + "</color>" );
		
		// upTime is recalculated just before it is written, so every save stores the current
		// playing time.
		RefreshPlayerStats(); // always update the time spent playing
		SavePlayerData();
		
		StartCoroutine( ClearDirtyFlags( true ) );
		// The guard is released only after the write, so a change made during the wait does not
		// start a second save for the same window.
		delayedSaveInProgress = false;
	}

	
	/// <summary>
	// serialise data to json object and save
	/// </summary>
	private void SavePlayerData(){
		// Once DisableSaving has been called, every later player data save is dropped for the rest
		// of the session. Settings saves do not check this flag.
		if( disableSaving ){  // used to prevent saving in WebGL builds when pref data saving is declined
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( "<color=cyan>==== SAVING ABORTED ====</color>" );
			return;
		}

		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "<color=cyan>==== SAVING!!! ====</color>" );
		
		JSONObject root = new JSONObject();
		root.AddField( "version", Application.version );

		JSONObject stats = new JSONObject();
		stats.AddField( "sessions",playerStats.sessions );
		stats.AddField( "upTime",playerStats.upTime );
		stats.AddField( "thrustTime",playerStats.thrustTime );
		stats.AddField( "totalRuns",playerStats.totalRuns );
		stats.AddField( "multiLapDodgewall",playerStats.multiLapDodgewall );
		stats.AddField( "noLeftTurnAttempt",playerStats.noLeftTurnAttempt );
		root.AddField( "stats", stats );
		
		JSONObject levels = new JSONObject();
		foreach( ChallengeDataRecord d in challengeData ){
			JSONObject dataRecord = new JSONObject();
			dataRecord.AddField( "s", d.starsAwarded );
			dataRecord.AddField( "t", d.bestTime );
			// Keys are padded to two digits, such as "07". The loader builds its keys the same
			// way, so both formats must stay in step.
			levels.AddField( d.id.ToString("00"), dataRecord );
		}
		root.AddField( "levels", levels );
		
		{
			JSONObject dataRecord = new JSONObject();
			dataRecord.AddField( "offset", unlockLineInfo.offset );
			// The uStars array is written only when it has entries. An empty list simply leaves
			// the field out, and loading treats a missing field as no stars.
			if( unlockLineInfo.unhandledAwardedStars.Count > 0 ){
				JSONObject unhandledAwardedStars = new JSONObject( JSONObject.Type.ARRAY );
				foreach( int id in unlockLineInfo.unhandledAwardedStars )
					unhandledAwardedStars.Add( id );
				dataRecord.AddField( "uStars", unhandledAwardedStars );
			}
			root.AddField( "uline", dataRecord );
		}
		
		{
			JSONObject storyJson = new JSONObject();
			{
				StoryManager.StoryInfo story = storyData.storyInfo;
				storyJson.AddField( "c", (int)story.chapter); // chapter complete
				// Quiz completion is packed into one int, so the bits past the first 32 are not
				// saved.
				int[] quizArr = new int[1];
				story.quizCompletion.CopyTo( quizArr, 0 );
				storyJson.AddField( "q", quizArr[0] );
				storyJson.AddField( "coins", story.coins);
				root.AddField( "story", storyJson );
			}
		}
		
		// Replay data stays null until something sets it, and in that case the field is left out
		// of the save.
		if( cutsceneReplayInfo.data != null ){	// endings have been unlocked
			int[] endingsArr = new int[ (int)Mathf.Ceil( cutsceneReplayInfo.data.Length/32f ) ];
			cutsceneReplayInfo.data.CopyTo( endingsArr, 0 );
			JSONObject endingsJson = new JSONObject( JSONObject.Type.ARRAY );
			foreach( int end in endingsArr )
				endingsJson.Add( end );
			root.AddField( "replay", endingsJson );
		}
		
		if( fileAndTalkInfo.filesCollected != null ){
			int[] filesCollectedArr = new int[ (int)Mathf.Ceil( fileAndTalkInfo.filesCollected.Length/32f ) ];
			fileAndTalkInfo.filesCollected.CopyTo( filesCollectedArr, 0 );
			JSONObject filesCollectedJson = new JSONObject( JSONObject.Type.ARRAY );
			foreach( int file in filesCollectedArr )
				filesCollectedJson.Add( file );
			root.AddField( "filesC", filesCollectedJson );
		}
		
		if( fileAndTalkInfo.filesUsed != null ){
			int[] filesUsedArr = new int[ (int)Mathf.Ceil( fileAndTalkInfo.filesUsed.Length/32f ) ];
			fileAndTalkInfo.filesUsed.CopyTo( filesUsedArr, 0 );
			JSONObject filesUsedJson = new JSONObject( JSONObject.Type.ARRAY );
			foreach( int fileU in filesUsedArr )
				filesUsedJson.Add( fileU );
			root.AddField( "filesU", filesUsedJson );
		}
		
		if( fileAndTalkInfo.talksUsed != null ){
			int[] talksUsedArr = new int[ (int)Mathf.Ceil( fileAndTalkInfo.talksUsed.Length/32f ) ];
			fileAndTalkInfo.talksUsed.CopyTo( talksUsedArr, 0 );
			JSONObject talksUsedJson = new JSONObject( JSONObject.Type.ARRAY );
			foreach( int talkU in talksUsedArr )
				talksUsedJson.Add( talkU );
			root.AddField( "talksU", talksUsedJson );
		}

		{
			JSONObject filesRemapJson = new JSONObject( JSONObject.Type.ARRAY );
			// fileRemap is written in full, including the -1 entries that mean no content has been
			// assigned yet.
			foreach( int remap in fileAndTalkInfo.fileRemap )
				filesRemapJson.Add( remap );
			root.AddField( "filesR", filesRemapJson );
		}
		
		{
			string JSONString = root.ToString();
			if( GameManager.instance.verboseLogPlayerData)
				Debug.Log( "<color=cyan>Saving PlayerData:" + Environment.NewLine + JSONString + "</color>" );
			if( GameManager.instance.obfuscatePlayerDataOnSave )
				JSONString = CypherString( JSONString );
			PlayerPrefs.SetString( "PlayerData", JSONString );
			// This flushes to storage right away. Settings saves only call SetString and rely on a
			// later flush.
			PlayerPrefs.Save(); // extra safety for web builds
		}
	}
	
	
	/// <summary>
	/// read saved jseon - if non exists return null
	/// </summary>
	private JSONObject LoadPlayerData(){
		if( !PlayerPrefs.HasKey("PlayerData") )
			return null;
		string pdString = PlayerPrefs.GetString( "PlayerData" );
		// decypher here
		if( pdString.Length > 0 && pdString[0] != '{' ) // legacy data lost - now starts with { character
			pdString = DecypherString( pdString );
		return new JSONObject( pdString );
	}
	/// <summary>
	/// read in player data and update the strct values iff changed
	/// </summary>
	private void UpdatePlayerData( JSONObject plData ){
		if( plData == null ) 
			return;

		if( plData.HasField( "version" ) ){
			PlayerDataVersion = plData["version"].str;
		}

		if( plData.HasField( "stats" ) ){
			JSONObject stats = plData["stats"];
			if( stats.HasField( "sessions" ) ){
				playerStats.sessions = (int)stats["sessions"].i;
			}
			if( stats.HasField( "upTime" ) ){
				JSONObject upTimeJson = stats["upTime"];
				playerStats.upTime = (int)upTimeJson.i;
				// The value loaded here is the base that RefreshPlayerStats adds this session's
				// running time to.
				playerStats.upTimeAtLastLoad = (int)upTimeJson.i; // cache the actual upTime val when the data loaded in
			}
			if( stats.HasField( "thrustTime" ) ){
				playerStats.thrustTime = stats["thrustTime"].f;
			}
			if( stats.HasField( "totalRuns" ) ){
				playerStats.totalRuns = (int)stats["totalRuns"].i;
			}
			if( stats.HasField( "multiLapDodgewall" ) ){
				playerStats.multiLapDodgewall = stats["multiLapDodgewall"].b;
			}
			if( stats.HasField( "noLeftTurnAttempt" ) ){
				playerStats.noLeftTurnAttempt = stats["noLeftTurnAttempt"].b;
			}
		}
		
		if( plData.HasField( "levels" ) ){
			JSONObject levels = plData["levels"];
			for( int i=0; i<challengeData.Length; i++ ){
				if( levels.HasField( challengeData[i].id.ToString("00") ) ){
					JSONObject dataRecord = levels[ challengeData[i].id.ToString("00") ];
					if( dataRecord.HasField( "s" ) ){
						// take the max here because missing levels will've written a 
						// 0 record in the game to avoid errors
						int stars = (int)dataRecord["s"].i;
						// Stars merge by taking the maximum, and the setter also caps the value at
						// starsAvailable. A saved 3 on a level that now offers 2 loads as 2.
						challengeData[i].starsAwarded = 
							Mathf.Max( challengeData[i].starsAwarded, stars );
					}
					if( dataRecord.HasField( "t" ) )
						challengeData[i].bestTime = dataRecord["t"].n;

					// Loaded values are not new changes. Clearing the flag stops the first later
					// event from counting loaded data as unsaved.
					challengeData[i].dirty = false;
				}
			}
		}
		
		if( plData.HasField( "uline" ) ){
			JSONObject dataRecord = plData["uline"];
			if( dataRecord.HasField( "offset" ) )
				unlockLineInfo.offset = dataRecord["offset"].n;
			if( dataRecord.HasField( "uStars" ) ){
				JSONObject unhandledStars = dataRecord["uStars"];
				// These ids are added onto the list and not deduplicated, so calling this loader
				// twice would double them.
				for( int i=0; i<unhandledStars.Count; ++i )
					unlockLineInfo.AddUnhandledAwardedStar( (int)unhandledStars[i].i );
			}
			unlockLineInfo.dirty = false;
		}

		if( plData.HasField( "story" ) ){
			StoryManager.StoryInfo story = storyData.storyInfo;
			JSONObject storyJson = plData["story"];
			if( storyJson.HasField("c") )
				story.chapter = (StoryManager.Chapter)Mathf.Max( (int)story.chapter, (int)storyJson["c"].i );
			if( storyJson.HasField("q") ){	// track quiz completion
				int[] intArr = new int[]{(int)storyJson["q"].i};
				BitArray q = new BitArray( intArr );
				// Only as many quiz bits as the current mode count are read, and a saved bit can
				// set a flag but never clear it.
				for( int i=0; i<story.quizCompletion.Count; ++i )
					story.quizCompletion[i] = story.quizCompletion[i] || q[i];
			}
			if( storyJson.HasField("coins") ) // for backwards compat
				story.coins = (int)storyJson["coins"].i;
			storyData.storyInfo = story;
		}
		if( plData.HasField( "replay" ) ){
			// replay data
			JSONObject replay = plData["replay"];
			int[] intArr = new int[replay.Count];
			for( int i=0; i<replay.Count; ++i )
				intArr[i] = (int)replay[i].i;
			cutsceneReplayInfo.data = new BitArray( intArr );
			cutsceneReplayInfo.dirty = false;
		}
		if( plData.HasField( "filesC" ) ){
			// collectible files records
			JSONObject filesC = plData["filesC"];
			int[] intArr = new int[filesC.Count];
			for( int i=0; i<filesC.Count; ++i )
				intArr[i] = (int)filesC[i].i;
			BitArray b = new BitArray(intArr);
			// Setting Length resizes the array to maxFiles, dropping extra bits or padding with
			// false. Files saved as one int come back as 32 bits, so without this the length would
			// be 32.
			b.Length = maxFiles;
			fileAndTalkInfo.filesCollected = b;
			fileAndTalkInfo.dirty = false;
		}
		if( plData.HasField( "filesU" ) ){
			// collectible files records
			JSONObject filesU = plData["filesU"];
			int[] intArr = new int[filesU.Count];
			for( int i=0; i<filesU.Count; ++i )
				intArr[i] = (int)filesU[i].i;
			BitArray b = new BitArray(intArr);
			b.Length = maxFiles;
			fileAndTalkInfo.filesUsed = b;
			fileAndTalkInfo.dirty = false;
		}
		if( plData.HasField( "talksU" ) ){
			// collectible files records
			JSONObject talksU = plData["talksU"];
			int[] intArr = new int[talksU.Count];
			for( int i=0; i<talksU.Count; ++i )
				intArr[i] = (int)talksU[i].i;
			BitArray b = new BitArray(intArr);
			b.Length = maxTalks;
			fileAndTalkInfo.talksUsed = b;
			fileAndTalkInfo.dirty = false;

		}
		if( plData.HasField( "filesR" ) ){
			JSONObject filesR = plData["filesR"];
			int[] intArr = new int[filesR.Count];
			for( int i=0; i<filesR.Count; ++i )
				intArr[i] = (int)filesR[i].i;
			// The saved array is used as it is. If it is shorter than maxFiles, later index
			// lookups can run past its end.
			fileAndTalkInfo.fileRemap = intArr;
			fileAndTalkInfo.dirty = false;
		}
	} // END UPDATE PLAYER DATA
	
	/// <summary>
	// serialise settings to json object and save
	/// </summary>
	private void SaveSettings(){
		JSONObject root = new JSONObject();
		root.AddField( "version", Application.version );
		if( settings.language != null )
			root.AddField( "language", settings.language );
		root.AddField( "sfx", settings.sfxVolume );
		root.AddField( "mus", settings.musicVolume );
		// The default of -1 stands for "not chosen", so no scale is written until a positive one
		// has been set.
		if( settings.renderScale > 0f )
			root.AddField( "rScale", settings.renderScale );
		if( settings.renderQuality != null ){
			int[] qualityArr = new int[1];
			settings.renderQuality.CopyTo( qualityArr, 0 );
			root.AddField( "rQuality", qualityArr[0] );
		}
		root.AddField( "disableRenderFX", settings.disableRenderFX );
		root.AddField( "useGameServices", settings.useGameServices );
		root.AddField( "autoConnectAttempted", settings.gameServicesAutoConnectAttempted );
		root.AddField( "androidSupressRateUs", settings.androidSupressRateUs );
		root.AddField( "supressGoodPerformanceRateUs", settings.supressGoodPerformanceRateUs );
		
		// Settings are written on every change and not through the delayed save, so they are saved
		// even while a race is in progress.
		string JSONString = root.ToString();
		if( GameManager.instance.verboseLogPlayerData)
			Debug.Log( "<color=cyan>Saving PlayerSettings:" + Environment.NewLine + JSONString + "</color>" );
		if( GameManager.instance.obfuscatePlayerDataOnSave )
			JSONString = CypherString( JSONString );
		PlayerPrefs.SetString( "PlayerSettings", JSONString );
	}
	
	
	/// <summary>
	/// read saved data - if non exists return null
	/// </summary>
	/// <returns>The load.</returns>
	private JSONObject LoadSettings(){
		if( !PlayerPrefs.HasKey("PlayerSettings") )
			return null;
		string psString = PlayerPrefs.GetString( "PlayerSettings" );
		// decypher here
		if( psString.Length > 0 && psString[0] != '{' ) // legacy data lost - now starts with { character
			psString = DecypherString( psString );
		return new JSONObject( psString );
	}
	/// <summary>
	/// read in player data and update the strct values iff changed
	/// </summary>
	private void UpdateSettings( JSONObject data ){
		if( data == null ) 
			return;

		if( data.HasField( "version" ) ){
			SettingsVersion = data["version"].str;
		}
		if( data.HasField( "language" ) ){
			// The property setters below clamp the values and set dirty. The `settings.dirty = false;`
			// at the end then clears dirty, so loading on its own never starts a save.
			settings.language = data["language"].str;
		}
		if( data.HasField( "sfx" ) ){
			settings.sfxVolume = data["sfx"].f;
		}
		if( data.HasField( "mus" ) ){
			settings.musicVolume = data["mus"].f;
		}
		if( data.HasField( "rScale" ) ){
			settings.renderScale = data["rScale"].f;
		}
		if( data.HasField( "rQuality" ) ){
			int[] intArr = new int[]{(int)data["rQuality"].i};
			settings.renderQuality = new BitArray( intArr );
		}
		if( data.HasField( "disableRenderFX" ) ){
			settings.disableRenderFX = data["disableRenderFX"].b;
		}
		if( data.HasField( "useGameServices" ) ){
			settings.useGameServices = data["useGameServices"].b;
		}
		if( data.HasField( "autoConnectAttempted" ) ){
			settings.gameServicesAutoConnectAttempted = data["autoConnectAttempted"].b;
		}
		if( data.HasField( "androidSupressRateUs" ) ){
			settings.androidSupressRateUs = data["androidSupressRateUs"].b;
		}
		if( data.HasField( "supressGoodPerformanceRateUs" ) ){
			settings.supressGoodPerformanceRateUs = data["supressGoodPerformanceRateUs"].b;
		}
		
		settings.dirty = false;
	}
	
	
	/// <summary>
	/// encypher a string by adding a char offset to all it's chars
	/// this is used internally to prevent players from editing config
	/// </summary>
	/// <returns>The decyphered string</returns>
	/// <param name="data">Data.</param>
	/// <param name="cypher">If set to <c>true</c> cypher. don't cypher if false</param>
	private string CypherDecypherString( string data, bool cypher ){
		string result = String.Empty;
		for( int i=0; i<data.Length; ++i )
			result += (char)( data[i] + ( cypherOffset * ( cypher ? 1 : - 1) ) ); // offset char
		return result;
	}
	private string CypherString( string data ){ return CypherDecypherString( data, true ); }
	private string DecypherString( string data ){ return CypherDecypherString( data, false ); }
	
	
	
	/// <summary>
	/// External Accessors
	/// </summary>
	public ChallengeDataRecord GetChallengeDataRecord( int id ){ return challengeData[ id ]; }
	public int GetTotalStarsAwarded(){
		int result = 0;
		foreach( ChallengeDataRecord d in challengeData )
			result += d.starsAwarded;
		return result;
	}
	public int GetTotalStarsAvailable(){
		int result = 0;
		foreach( ChallengeDataRecord d in challengeData )
			result += d.starsAvailable;
		return result;
	}
	public bool SaveDataExists() {
		// The presence of save data is judged only by stars. Stats, story or settings on their own
		// do not count.
		if( GetTotalStarsAwarded() > 0 )
			return true;
		return false;
	}
	public bool TutorialCompleted() {
		return GetChallengeDataRecord(0).isComplete;
	}
	public UnlockLineInfo GetUnlockLineInfo() { return unlockLineInfo; }
	public StoryManager.StoryInfo GetStoryData() { return storyData.storyInfo; }
	public BitArray GetCutsceneReplayInfo() { return cutsceneReplayInfo.data; }
	public bool GetAnyFileCollected() {
		int[] arr = new int[1];
		// Only the first 32 bits are checked. This throws if filesCollected is null, unlike the
		// getters below.
		fileAndTalkInfo.filesCollected.CopyTo( arr, 0 );
		return arr[0] > 0;
	}
	public bool GetFileCollected(int index) {
		if( fileAndTalkInfo.filesCollected == null )
			return false;
		if( index >= fileAndTalkInfo.filesCollected.Length )
			return false;
		return fileAndTalkInfo.filesCollected[index];
	}
	public int GetTotalFilesCollected(){
		int count = 0;
		if( fileAndTalkInfo.filesCollected != null ){
			for( int i=0; i<fileAndTalkInfo.filesCollected.Length; ++i ){
				if( fileAndTalkInfo.filesCollected[i] )
					count++;
			}
		}
		return count;
	}
	public bool GetAnyFileUsed() {
		if( fileAndTalkInfo.filesUsed == null )
			return false;
		int[] arr = new int[1];
		fileAndTalkInfo.filesUsed.CopyTo( arr, 0 );
		return arr[0] > 0;
	}
	public bool GetFileUsed(int index) {
		if( fileAndTalkInfo.filesUsed == null )
			return false;
		if( index >= fileAndTalkInfo.filesUsed.Length )
			return false;
		return fileAndTalkInfo.filesUsed[index];
	}
	public int GetFileContentID( int collectibleIndex ) {
		// Content is assigned lazily, the first time each collectible is asked for. It then stays
		// fixed, because the remap array is saved.
		if( fileAndTalkInfo.fileRemap[collectibleIndex] == -1 ){
			// read the data from the next available content bank - incrementally
			int assetIndex = 0;
			int bank = -1;
			int[] fileRemap = (int[])fileAndTalkInfo.fileRemap.Clone();
			// This walks the banks in order to find the one that holds collectibleIndex. With
			// banks {4,4,4,3,1}, index 9 falls in bank 2.
			for( int b=0; b<fileAndTalkInfo.fileBanks.Length; ++b ){
				for( int i=0; i<fileAndTalkInfo.fileBanks[b]; ++i ){	// loop through each index of each bank
					if( assetIndex == collectibleIndex )
						bank = b;
					assetIndex++;
				}
			}
			// check what index we're up to in the chosen bank
			int bankStart = 0;
			// bankStart becomes the first index of that bank. For bank 2 that is 4+4 = 8.
			for( int b=0; b<bank; ++b )
				bankStart += fileAndTalkInfo.fileBanks[b];
			// check the fileRemap for the current highest count in that bank
			int highest = -1;
			for( int i=bankStart; i<bankStart + fileAndTalkInfo.fileBanks[bank]; ++i )
				highest = Mathf.Max( highest, fileRemap[i] );
			// The next slot is one past the highest slot already taken in the bank. When the bank
			// is empty it starts at the bank's first index, so for bank 2 it starts at 8.
			if( highest != -1 )
				fileRemap[collectibleIndex] = highest + 1;
			else
				fileRemap[collectibleIndex] = bankStart;
			fileAndTalkInfo.fileRemap = fileRemap;
		}
		if( fileAndTalkInfo.dirty && Event_PlayerData_FileAndTalkDataChanged != null )
			Event_PlayerData_FileAndTalkDataChanged();
		return fileAndTalkInfo.fileRemap[collectibleIndex];
	}
	public bool GetTalkUsed(int index) {
		if( fileAndTalkInfo.talksUsed == null )
			return false;
		if( index >= fileAndTalkInfo.talksUsed.Length )
			return false;
		return fileAndTalkInfo.talksUsed[index];
	}
	public int GetTotalTalkUsed(){
		int count = 0;
		if( fileAndTalkInfo.talksUsed != null ){
			for( int i=0; i<fileAndTalkInfo.talksUsed.Length; ++i ){
				if( fileAndTalkInfo.talksUsed[i] )
					count++;
			}
		}
		return count;
	}
	public PlayerStats GetPlayerStats(){ return playerStats; }
	public Settings GetSettings(){ return settings; }
	public string GetLanguage() { return settings.language; }
	public float GetSfxVolume() { return settings.sfxVolume; }
	public float GetMusicVolume() { return settings.musicVolume; }
    public RenderConfig? GetRenderConfig() {
		if( settings.renderScale > 0f && settings.renderQuality != null )
			return new RenderConfig( new ResolutionInfo( settings.renderScale ), new QualityInfo( settings.renderQuality ) );
		return null;
	}
	
	public string GetPlayerDataVersion() { return PlayerDataVersion; }
	public bool IsPlayerDataVersionUpToDate() {
		if( PlayerDataVersion == null ) return false;
		return ( PlayerDataVersion == Application.version );
	}
	public string GetSettingsVersion() { return SettingsVersion; }
	public bool IsSettingsVersionUpToDate() {
		if( SettingsVersion == null ) return false;
		return ( SettingsVersion == Application.version );
	}


	
	/// <summary>
	/// External Mutators
	/// </summary>
	public void SetChallengeCompletion( int id, int starsAwarded, float time, bool playerInitiated = false ) {
		if( id >= 0 && id < challengeData.Length ) {
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( string.Format( "SetChallengeCompletion - id: {0} starsAwarded: {1} time: {2} playerInit: {3}", id, starsAwarded, time, playerInitiated ) );
			// The total-star difference drives the award events, and one star event fires for each
			// new star.
			int oldStarTotal = GetTotalStarsAwarded();
			if( starsAwarded > challengeData[ id ].starsAwarded )
				challengeData[ id ].starsAwarded = starsAwarded;
			else if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( "star count is equal or worse. ignoring." );
			float oldTime = challengeData[ id ].bestTime;
			ChallengeManager.ScoreOrdering scoreOrder = ChallengeManager.GetRaceFormatScoreOrder( (ChallengeManager.RaceFormat)GameManager.instance.challenges.Rows[id]._RaceFormat );
			// protecting against 0 times for cases where challenge complete happens in game test mode and not all times are configured properly
			if( oldTime == 0f || ( scoreOrder == ChallengeManager.ScoreOrdering.LargerIsBetter && time > oldTime ) ||
				( scoreOrder == ChallengeManager.ScoreOrdering.SmallerIsBetter && time < oldTime ) )
				challengeData[ id ].bestTime = time;
			else if( GameManager.instance.verboseLogPlayerData )
				Debug.Log( "score is worse than recorded best. ignoring." );
			int newStarTotal = GetTotalStarsAwarded();
			
			// broadcast award event
			if( playerInitiated && (newStarTotal > oldStarTotal) ) {
				if( Event_PlayerData_PlayerCompletedChallenge != null )
					Event_PlayerData_PlayerCompletedChallenge( id );
				for( int i = oldStarTotal; i < newStarTotal; ++i ) {
					if( Event_PlayerData_PlayerStarAwarded != null )
						Event_PlayerData_PlayerStarAwarded();
					if( Event_PlayerData_PlayerStarAwardedForChallenge != null )
						Event_PlayerData_PlayerStarAwardedForChallenge( id );
				}
			}
			
			// broadcast data change event
			if( challengeData[ id ].dirty && Event_PlayerData_ChallengeDataChanged != null )
				Event_PlayerData_ChallengeDataChanged();
		}
	}
	public void SetUnlockLineOffset( float offset ) {
		// The offset setter ignores values that are zero or below, so nothing here resets it to 0.
		unlockLineInfo.offset = offset;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetUnlockLinePos - New offset: " + unlockLineInfo.offset );
		if( unlockLineInfo.dirty && Event_PlayerData_UnlockLineChanged != null )
			Event_PlayerData_UnlockLineChanged();
	}
	/// <summary>
	/// Progress values are kept in memory only. They are never saved and do not raise any event.
	/// </summary>
	public void SetUnlockLineProgress( float total, float chapter ) { 
		unlockLineInfo.progressTotal = total; 
		unlockLineInfo.progressChapter = chapter;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetUnlockLinePos - New progress total: " + unlockLineInfo.progressTotal + " chapter: " + unlockLineInfo.progressChapter ); 
	}
	public void AddUnlockLineUnhandledAwardedStar( int id ) {
		unlockLineInfo.AddUnhandledAwardedStar( id );
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log("AddUnlockLineUnhandledAwardedStar - list count: " + unlockLineInfo.unhandledAwardedStars.Count );
		if( unlockLineInfo.dirty && Event_PlayerData_UnlockLineChanged != null )
			Event_PlayerData_UnlockLineChanged();
	}
	public void ClearUnlockLineUnhandledAwardedStars() {
		unlockLineInfo.ClearUnhandledAwardedStars();
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log("ClearUnlockLineUnhandledAwardedStars - list cleared" );
		if( unlockLineInfo.dirty && Event_PlayerData_UnlockLineChanged != null )
			Event_PlayerData_UnlockLineChanged();
	}
	
	public void SetStoryData( StoryManager.StoryInfo s ) { 
		storyData.storyInfo = s;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetStoryData called" );
		if( storyData.dirty && Event_PlayerData_StoryDataChanged != null )
			Event_PlayerData_StoryDataChanged();
	}
	public void SetCutsceneReplayInfo( BitArray data ) { 
		cutsceneReplayInfo.data = data; 
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetCutscenePlayedData - called" );
		if( cutsceneReplayInfo.dirty && Event_PlayerData_CutsceneReplayDataChanged != null )
			Event_PlayerData_CutsceneReplayDataChanged();
	}
	
	public void SetFileCollected( int index ) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log("SetFileAsCollected - called " + index);
		if( index >= fileAndTalkInfo.filesCollected.Length || index < 0 ){
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log("index out of bounds: " + index);
			return;
		}
		// Changes go to a copy so the property setter can compare the new bits with the old ones
		// and decide whether the data is dirty.
		BitArray updated = new BitArray(fileAndTalkInfo.filesCollected);
		updated[index] = true;
		fileAndTalkInfo.filesCollected = updated;
		// broadcast data change event
		if( fileAndTalkInfo.dirty ) {
			if( Event_PlayerData_FileCollected != null )
				Event_PlayerData_FileCollected(index);
			if( Event_PlayerData_FileAndTalkDataChanged != null )
				Event_PlayerData_FileAndTalkDataChanged();
		}
	}
	public void SetFileUsed( int index ) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log("SetFileSeen - called " + index);
		// Unlike SetFileCollected, this has no check for negative indexes.
		if( index >= fileAndTalkInfo.filesUsed.Length ){
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log("index out of bounds: " + index);
			return;
		}
		BitArray updated = new BitArray(fileAndTalkInfo.filesUsed);
		updated[index] = true;
		fileAndTalkInfo.filesUsed = updated;
		// broadcast data change event
		if( fileAndTalkInfo.dirty ) {
			if( Event_PlayerData_FileUsed != null )
				Event_PlayerData_FileUsed(index);
			if( Event_PlayerData_FileContentUsed != null )
			Event_PlayerData_FileContentUsed(GetFileContentID(index)); // pass the 'location' of the file in the addressables
			if( Event_PlayerData_FileAndTalkDataChanged != null )
				Event_PlayerData_FileAndTalkDataChanged();
		}
	}
	public void SetTalkUsed( int index ) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log("SetTalkUsed - called " + index);
		if( index >= fileAndTalkInfo.talksUsed.Length ){
			if( GameManager.instance.verboseLogPlayerData )
				Debug.Log("index out of bounds: " + index);
			return;
		}
		BitArray updated = new BitArray(fileAndTalkInfo.talksUsed);
		updated[index] = true;
		fileAndTalkInfo.talksUsed = updated;
		// broadcast data change event
		if( fileAndTalkInfo.dirty ) {
			if( Event_PlayerData_TalkUsed != null )
				Event_PlayerData_TalkUsed(index);
			if( Event_PlayerData_FileAndTalkDataChanged != null )
				Event_PlayerData_FileAndTalkDataChanged();
		}
	}
	
	// stats accessors 
	public void RefreshPlayerStats() {
		// update our uptime value, ensuring that it won't overflow when we next store it as an int
		// (we store upTimeAtLastLoad because it's possible to change upTime at runtime and we want the runtime val ignored here)
		long currUpTime = (long)playerStats.upTimeAtLastLoad + Mathf.RoundToInt( Time.unscaledTime );
		// The total is kept in a long and capped at int.MaxValue, so it cannot wrap negative. It
		// grows from the value loaded at startup plus the seconds since startup, so changes made
		// to upTime during play are overwritten.
		playerStats.upTime = (int)Math.Min( int.MaxValue, currUpTime );

		// broadcast changed
		if( Event_PlayerData_StatsChanged != null )
			Event_PlayerData_StatsChanged();
	}
	public void IncrementThrustTimeStat(float time) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "IncrementThrustTimeStat: " + time );
		if( time > 0f ) {
			playerStats.thrustTime += time;
			// broadcast changed
			if( Event_PlayerData_StatsChanged != null )
				Event_PlayerData_StatsChanged();
		}
	}
	public void IncrementRunsStat( int runs ){
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "IncrementRunsStat: " + runs );
		if( runs > 0 ) {
			playerStats.totalRuns += runs;
			// broadcast changed
			if( Event_PlayerData_StatsChanged != null )
				Event_PlayerData_StatsChanged();
		}
	}
	public void SetMultiLapDodgewallStat( bool val ) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetMultiLapDodgewallStat: " + val );
		if( val && playerStats.multiLapDodgewall != val ) {
			playerStats.multiLapDodgewall = val;
			// broadcast changed
			if( Event_PlayerData_StatsChanged != null )
				Event_PlayerData_StatsChanged();
		}
	}
	public void SetNoLeftTurnAttemptStat( bool val ) {
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetNoLeftTurnAttemptStat: " + val );
		if( val && playerStats.noLeftTurnAttempt != val ) {
			playerStats.noLeftTurnAttempt = val;
			// broadcast changed
			if( Event_PlayerData_StatsChanged != null )
				Event_PlayerData_StatsChanged();
		}
	}

	public void SetLanguage( string newLanguage ){
		settings.language = newLanguage;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetLanguage: " + settings.language );
		if( settings.dirty ){
			// broadcast language changed
			if( Event_PlayerData_LanguageChanged != null )
				Event_PlayerData_LanguageChanged();
			// broadcast setting changed
			if( Event_PlayerData_SettingsChanged != null )
				Event_PlayerData_SettingsChanged();
		}
	}
	public void SetSfxVolume( float v ) {
		settings.sfxVolume = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetSFXVolume: " + settings.sfxVolume );
		// broadcast settings changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	public void SetMusicVolume( float v ) {
		settings.musicVolume = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetMusicVolume: " + settings.musicVolume );
		// broadcast settings changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	public void SetRenderConfig( RenderConfig r ) {
		settings.renderScale = r.resolution.scale;
		BitArray qual = new BitArray( 4 );
		qual[ 0 ] = r.quality.chromatic;
		qual[ 1 ] = r.quality.reflection;
		qual[ 2 ] = r.quality.scanline;
		qual[ 3 ] = r.quality.bloom;
		settings.renderQuality = qual;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetRenderConfig: " + settings.renderScale + " " + settings.renderQuality );

		// make sure we save out the first CalculateProfile call for this current settings version
		// this enables us to compare other people's performance with our config easily
		// fudge the dirty flag
		if( !IsSettingsVersionUpToDate() ) 
			settings.dirty = true;

		// broadcast settings changed
		if( settings.dirty && Event_PlayerData_RenderConfigChanged != null )
			Event_PlayerData_RenderConfigChanged();
	}
	public void SetDisableRenderFX( bool v ) {
		settings.disableRenderFX = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetDisableRenderFX: " + settings.disableRenderFX );
		if( settings.dirty){
			// broadcast render config changed
			if( Event_PlayerData_RenderConfigChanged != null )
				Event_PlayerData_RenderConfigChanged();
			// broadcast setting changed
			if( Event_PlayerData_SettingsChanged != null )
				Event_PlayerData_SettingsChanged();
		}
	}
	public void SetUseGameServices( bool v ) {
		settings.useGameServices = v;
		// Choosing either way counts as an attempt, so an automatic connect is not tried again.
		SetGameServicesAutoConnectAttempted( true );
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetUseGameServices: " + settings.useGameServices );
		// broadcast setting changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	public void SetGameServicesAutoConnectAttempted( bool v ) {
		settings.gameServicesAutoConnectAttempted = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetGameServicesAutoConnectAttempted: " + settings.gameServicesAutoConnectAttempted );
		// broadcast setting changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	public void SetAndroidSupressRateUs( bool v ) {
		settings.androidSupressRateUs = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetAndroidSupressRateUs: " + settings.androidSupressRateUs );
		// broadcast setting changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	public void SetSupressGoodPerformanceRateUs( bool v ) {
		settings.supressGoodPerformanceRateUs = v;
		if( GameManager.instance.verboseLogPlayerData )
			Debug.Log( "SetSupressGoodPerformanceRateUs: " + settings.supressGoodPerformanceRateUs );
		// broadcast setting changed
		if( settings.dirty && Event_PlayerData_SettingsChanged != null )
			Event_PlayerData_SettingsChanged();
	}
	
	#region structs
	public struct PlayerStats {
		private int _sessions; // total times the game has been run
		private int _upTime; // total seconds the game has been running
		public int upTimeAtLastLoad;
		private float _thrustTime;
		private int _totalRuns;
		public bool multiLapDodgewall;
		public bool noLeftTurnAttempt;
		
		// Accessors
		public int sessions {
			get { return _sessions; }
			set {
				// Counters only go up. A lower value or one at or below zero is ignored, so
				// loading or a later set can never reduce them.
				if( value > 0 && value > _sessions )
					_sessions = value;
			}
		}
		public int upTime {
			get { return _upTime;}
			set {
				if( value > 0 && value > _upTime)
					_upTime = value;
			}
		}
		public float thrustTime {
			get { return _thrustTime; }
			set {
				if( _thrustTime < value )
					_thrustTime = value;
			}
		}
		public int totalRuns {
			get { return _totalRuns; }
			set {
				if( _totalRuns < value )
					_totalRuns = value;
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public void Init () {
			// do not write to properties within a constructor, otherwise they will get equated and incorrectly
			_sessions = 0;
			_upTime = 0;
			upTimeAtLastLoad = 0;
			_thrustTime = 0f;
			_totalRuns = 0;
			multiLapDodgewall = false;
			noLeftTurnAttempt = false;
		}
	}

	public struct ChallengeDataRecord {
		public bool dirty;

		private int _id;
		private int _starsAvailable;
		private int _starsAwarded;
		private float _bestTime;
		
		// Accessors
		public int id {
			get { return _id; }
			set {
				if( value >= 0 )
					_id = value;
			}
		}
		public int starsAvailable {
			get { return _starsAvailable; }
			set {
				if( value >= 0 && value <= 3 )
					_starsAvailable = value;
			}
		}
		public int starsAwarded {
			get { return _starsAwarded; }
			set {
				// make sure starsAwarded never goes below 0 or above starsAvailable
				if( value < 0 )
					return;
				// Awards above starsAvailable are lowered to it, while negative awards are
				// ignored.
				if( value > starsAvailable )
					value = starsAvailable;
				if( value != _starsAwarded )
					dirty = true;
				_starsAwarded = value;
			}
		}
		public float bestTime {
			get { return _bestTime; }
			set {
				// make sure bestTime never goes below 0 - whether the value is better is left to the caller,
				// as not all challenges are about min time
				if( value <= 0f )
					return;
				dirty = true;
				_bestTime = value;
			}
		}
		
		public enum CompletionState {
			Incomplete
			,Complete
			,Complete100Percent
		}
		public CompletionState completionState {
			get {
				if( starsAvailable < 0 ){
					Debug.Log("Warning: stars Available data in PlayerPrefs for challenge " + id + " is incorrect.");
					return CompletionState.Incomplete;
				}
				else if ( starsAwarded == starsAvailable && starsAvailable != 0 )
					return CompletionState.Complete100Percent;
				else if (starsAwarded > 0)
					return CompletionState.Complete;
				return CompletionState.Incomplete;
			}
		}

		public bool isComplete {
			get { return completionState != CompletionState.Incomplete; }
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public void Init () {
			// do not write to properties within a constructor, otherwise they will get equated and incorrectly
			_id = -1;
		}
	}

	// struct to hold unlockline offset pos associated with chapter (or reset for the next chapter if -1)
	public struct UnlockLineInfo {
		public bool dirty;
		
		private float _offset;
		public float progressTotal;
		public float progressChapter;
		private int[] _unhandledAwardedStars;
		
		// Accessors

		public float offset {
			get { return _offset; }
			set {
				// Offsets of zero or below are ignored, so once an offset has been set it cannot
				// be cleared through this property.
				if( value > 0.0f && value != _offset ){
					_offset = value;
					dirty = true;
				}
			}
		}
		public List<int> unhandledAwardedStars {
			// This returns a copy, so editing the list does not change the stored stars. Use Add
			// and Clear to change them.
			get { return new List<int>( _unhandledAwardedStars ); }
		}
		
		// Initialisation
		public void Init() {
			// don't write values directly in constructors
			_offset = 0.0f;
			_unhandledAwardedStars = new int[0];
			progressTotal = -1f;
			progressChapter = -1f;
		}

		public void AddUnhandledAwardedStar( int id ) {
			int oldListLen = _unhandledAwardedStars.Length;
			List<int> ids = new List<int>( _unhandledAwardedStars );
			ids.Add( id );
			_unhandledAwardedStars = ids.ToArray();
			if( _unhandledAwardedStars.Length > oldListLen )
				dirty = true;
		}
		public void ClearUnhandledAwardedStars() {
			if( _unhandledAwardedStars.Length > 0 ){
				_unhandledAwardedStars = new int[0];
				dirty = true;
			}
		}
	};

	// struct which represents aggregated data records
	public struct StoryData {
		public bool dirty;

		private StoryManager.StoryInfo _storyInfo;

		// Accessors
		public StoryManager.StoryInfo storyInfo {
			get { return _storyInfo; }
			set {
				// new objects are always reference equal and can not be compared - no point in comparing prims either
				dirty = true;
				_storyInfo = value;
			}
		}
		
		// Initialisation
		public void Init() {
			// don't write values directly in constructors
			_storyInfo.chapter = StoryManager.Chapter.Tutorial;
            // There is one quiz bit for each BinaryUIController.Mode name.
            _storyInfo.quizCompletion = new BitArray( Enum.GetNames( typeof( BinaryUIController.Mode ) ).Length );
			_storyInfo.coins = 0;
		}
	};

	public struct CutsceneReplayInfo {
		public bool dirty;
		
		private BitArray _data;
		
		// Accessors
		public BitArray data {
			get { return _data; }
			set {
				if( !CompareBitarrays( value, _data ) )
					dirty = true;
				else
					Debug.Log("supplied replay data is identical");
				_data = value;
			}
		}
		
		// Initialisation
		public void Init() {
			// don't write values directly in constructors
			dirty = false;
			_data = null;
		}
	}

	public struct FileAndTalkInfo {
		public bool dirty;

		private BitArray _filesCollected;
		private BitArray _filesUsed;
		private BitArray _talksUsed;
		private int[] _fileRemap; // which of the available renderers shoud be displayed in each case
		public int[] fileBanks; // how many dp's are there in each addressable bank
		
		// Accessors
		public BitArray filesCollected {
			get { return _filesCollected; }
			set {
				if( !CompareBitarrays( value, _filesCollected ) )
					dirty = true;
				else if( GameManager.instance.verboseLogPlayerData )
					Debug.Log("supplied files collected data is identical");
				_filesCollected = value;
			}
		}
		public BitArray filesUsed {
			get { return _filesUsed; }
			set {
				if( !CompareBitarrays( value, _filesUsed ) )
					dirty = true;
				else if( GameManager.instance.verboseLogPlayerData )
					Debug.Log("supplied files used data is identical");
				_filesUsed = value;
			}
		}
		public BitArray talksUsed {
			get { return _talksUsed; }
			set {
				if( !CompareBitarrays( value, _talksUsed ) )
					dirty = true;
				else if( GameManager.instance.verboseLogPlayerData )
					Debug.Log("supplied talks used data is identical");
				_talksUsed = value;
			}
		}
		public int[] fileRemap {
			get { return _fileRemap; }
			set {
				// This compares references only. Assigning back the same array after editing it is
				// not seen as a change.
				if( value != _fileRemap )
					dirty = true;
				else
					Debug.Log("supplied files remap data is identical");
				_fileRemap = value;
			}
		}
		
		// Initialisation
		public void Init() {
			// don't write values directly in constructors
			dirty = false;
			_filesCollected = new BitArray( maxFiles, false );
			_filesUsed = new BitArray( maxFiles, false );
			_talksUsed = new BitArray( maxTalks, false );
			_fileRemap = new int[maxFiles];
			for( int i=0; i<_fileRemap.Length; ++i )
				_fileRemap[i] = -1;
			// The bank sizes add up to 16, which matches maxFiles. The remap logic assumes these
			// two stay in step.
			fileBanks = new int[]{ 4, 4, 4, 3, 1 }; // content banks 0-4
		}
	}
	#endregion
}
