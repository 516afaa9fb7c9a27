/*
 * Runs the whole game world from one Unity component. Each frame, Update first ticks timers, the
 * day and night sky, HUD layout and world entities. It then lets the active Mode fill the control
 * inputs, and afterwards applies ship motion, terrain collision, energy drain and the cockpit
 * gauges. The current Mode gates most steps through its Allow flags and is replaced through the
 * ActiveMode setter, which exits the old mode before entering the new one. World objects live in
 * the shared Entities list: the Create methods and level preparation fill it, and ProcessEntities
 * prunes it. A debug console turns typed commands into changes to the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldScript : MonoBehaviour {

	[Header("UI")]
	public GameObject MenuPanel;
	public GameObject ConsolePanel;
	public GameObject HelpPanel;
	public InputField ConsoleInput;
	public Text ConsoleOutput;

	[Header("Camera")]
	public Camera PrimaryCamera;
	public Camera ViewscreenCamera;
	public Camera CockpitCamera;
	public Camera ArtificialHorizonCamera;
	public Camera SkyboxCamera;
	public Camera RadarCamera;

	[Header("World")]
	public Light SunLight;
	public GameObject TerrainGroup;
	public GameObject SkyContainer;
	public GameObject Skybox;
	public GameObject Starbox;
	public Terrain TerrainMain;
	/// <summary>
	/// Each entry must carry a Terrain component; the tpe, tbmd and tregen console commands apply
	/// their changes to every one of them.
	/// </summary>
	public GameObject[] TerrainAll;
	public GameObject[] DustAll;
	public GameObject[] CloudsAll;
	public GameObject WorldEntityGroup;
	public GameObject WorldEntityViewscreenGroup;
	/// <summary>
	/// Every world object made by the Create methods; ProcessEntities removes entries that report
	/// destroyed, and placement, HUD and splash damage scan it by behaviour type.
	/// </summary>
	public List<WorldEntity> Entities = new List<WorldEntity>();
	public List<WorldEntity> EntitiesPending = new List<WorldEntity>();
	/// <summary>
	/// Seconds into the current day, advanced by ProcessSky and reset to 0 once it reaches
	/// DayLength.
	/// </summary>
	public float TimeOfDay;
	/// <summary>
	/// ResetTime copies this in; 232.2 / 540 is a day fraction of 0.43, equal to SkyDawnDayOffset,
	/// so a level opens on the sky's dawn-to-day boundary with the sun already in full day.
	/// </summary>
	public float TimeOfDayAtLevelStart = 232.2f;
	public float DayLength = 540f;
	public float TimeSpeedMultiplier = 1.0f;
	public float Latitude = 23.0f;

	[Header("Sky Settings")]
	public float SkyNightDawnOffset = 0.111f;
	public float SkyDawnOffset = 0.300f;
	public float SkyDawnDayOffset = 0.430f;
	public float SkyDayDuskOffset = 0.700f;
	public float SkyDuskOffset = 0.795f;
	public float SkyNightDuskOffset = 0.990f;
	public Color SkyDayColor = new Color(1.000f, 0.500f, 0.000f, 1.00f);
	public Color SkyDawnColor = new Color(0.500f, 0.300f, 0.400f, 1.00f);
	public Color SkyDuskColor = new Color(1.000f, 0.250f, 0.000f, 1.00f);
	public Color SkyNightColor = new Color(0.000f, 0.000f, 0.000f, 1.00f);
	/// <summary>
	/// The sun has its own offsets, independent of the sky's, used only by BlendSunColors; its dawn
	/// and dusk windows are narrower.
	/// </summary>
	public float SunNightDawnOffset = 0.250f;
	public float SunDawnOffset = 0.333f;
	public float SunDawnDayOffset = 0.360f;
	public float SunDayDuskOffset = 0.694f;
	public float SunDuskOffset = 0.715f;
	public float SunNightDuskOffset = 0.749f;
	public Color SunDayColor = new Color(1.000f, 1.000f, 1.000f);
	public Color SunDawnColor = new Color(0.500f, 0.100f, 0.400f);
	public Color SunDuskColor = new Color(1.000f, 0.560f, 0.160f);
	public Color SunNightColor = new Color(0.000f, 0.000f, 0.000f);
	/// <summary>
	/// Star visibility at each phase; dawn and dusk values meet the night and day values at the
	/// blend edges.
	/// </summary>
	public float StarAlphaDawn = 0.5f;
	public float StarAlphaDusk = 0.5f;
	public float StarAlphaDay = 0.0f;
	public float StarAlphaNight = 1.0f;
	/// <summary>
	/// Outputs of ProcessSky, rewritten every frame it runs; SkyColor also tints the altitude fade
	/// overlay.
	/// </summary>
	public float StarAlpha;
	public Color SkyColor;
	public Color SunColor;
	public Vector3 SunVector;

	[Header("Cockpit")]
	public GameObject Cockpit;
	public GameObject CockpitMesh;
	public GameObject CockpitMeshFrame;
	public Light CockpitInternalLight;
	public Canvas CockpitCanvas;
	public Color CockpitOverlayColorNoDamage;
	public Color CockpitOverlayColorDamage;
	public Color CockpitLightColorNoDamage;
	public Color CockpitLightColorDamage;
	public float CockpitLightIntensityNoDamage;
	public float CockpitLightIntensityDamage;
	public TextMeshProUGUI CockpitTextLevel;
	public TextMeshProUGUI CockpitTextTime;
	public TextMeshProUGUI CockpitTextLevelRPanel;
	public TextMeshProUGUI CockpitTextTimeRPanel;
	public TextMeshProUGUI CockpitTextPilotRange;
	public TextMeshProUGUI CockpitTextEnemiesDestroyed;
	public TextMeshProUGUI CockpitTextPilotsRescued;
	public TextMeshProUGUI CockpitTextScore;
	public GameObject[] CockpitMeterDangerousAltitude;
	public GameObject[] CockpitMeterThrust;
	public GameObject[] CockpitLockDots;
	public GameObject CockpitMeterShields;
	public GameObject CockpitMeterAltitudeGround;
	public GameObject CockpitMeterAltitudeHeight;
	public GameObject CockpitMeterWingClearanceLeft;
	public GameObject CockpitMeterWingClearanceRight;
	public GameObject CockpitCompass;
	public GameObject CockpitOverlay;
	public GameObject CockpitRadarMapCanvas;
	public GameObject LaunchDoorUpper;
	public GameObject LaunchDoorLower;
	public TextMesh LaunchDoorLevelNum;
	public GameObject[] LaunchTunnelLights;
	public Canvas TitleCanvas;
	public Canvas OptionsCanvas;
	public GameObject OptionsPanel;
	public Canvas MenuCanvas;
	public Canvas LoadingCanvas;
	public GameObject HudFlatPanel;
	public GameObject HudWidePanel;
	public GameObject HudMinimalPanel;
	public GameObject HudCommonPanel;
	public TextMeshProUGUI LoadingItemText;
	public GameObject LoadingProgress;
	public GameObject PreloadGroup;
	public GameObject PreloadItemsContainer;
	public GameObject TitleStarBackground;
	public Text TitleVersionText;
	public GameObject LaunchTunnelAtmosphereEntryTransparent;
	public GameObject LaunchTunnelAtmosphereEntryOpaque;
	public GameObject LaunchTunnelAtmosphereExitOpaque;
	public Color CockpitLightGoodOn;
	public Color CockpitLightGoodOff;
	public Color CockpitLightBadOn;
	public Color CockpitLightBadOff;
	public GameObject CockpitLightSystem;
	public GameObject CockpitLightLanded;
	public GameObject CockpitLightAirlock;
	public GameObject CockpitLightTurret;
	public GameObject CockpitLightSaucer;
	public GameObject CockpitLightPilot;
	public GameObject CockpitLightWeapon;
	public Text CockpitTextGoodMessage;
	public Text CockpitTextBadMessage;
	public Color CockpitTextGoodMessageColor;
	public Color CockpitTextBadMessageColor;
	public Color CockpitMeterAltitudeHeightExceededBlinkOnColor;
	public Color CockpitMeterAltitudeHeightExceededBlinkOffColor;
	public Color CockpitMeterAltitudeHeightNormalColor;
	public Color CockpitMeterAltitudeGroundColor;
	public Color CockpitMeterShieldsGoodColor;
	public Color CockpitMeterShieldsWarningColor;
	public Color CockpitMeterShieldsBadBlinkOnColor;
	public Color CockpitMeterShieldsBadBlinkOffColor;
	public Color CockpitTextColorDisabled;
	public Color CockpitTextColorBad;
	public Color CockpitTextColorMedium;
	public Color CockpitTextColorGood;
	public Color CockpitTextColorFlash;
	public GameObject CockpitViewOverlay;
	public GameObject RadarMapPlayerMarker;

	[Header("Terrain")]
	public Material TerrainMaterial;
	public Texture2D[] TerrainTextureColor = new Texture2D[4];
	public Texture2D[] TerrainTextureNorm = new Texture2D[4];

	[Header("Prefab")]
	public Transform PrefabLaserBolt;
	public Transform PrefabLaserStrike;
	public Transform PrefabLaserBeam;
	public Transform PrefabAMBBolt;
	public Transform PrefabTurret;
	public Transform PrefabSaucer;
	public Transform PrefabExplosion;
	public Transform PrefabTurretSmoke;
	public Transform PrefabPilotMarker;
	public Transform PrefabPilotCrashedShip;
	public Transform PrefabRadarMarkerCrashedShip;
	public Transform PrefabRadarMarkerPilot;
	public Transform PrefabRadarMarkerTurret;
	public Transform PrefabRadarMarkerSaucer;
	public Transform PrefabViewscreenCrashedShip;
	public Transform PrefabViewscreenPilot;
	public Transform PrefabViewscreenTurret;
	public Transform PrefabViewscreenSaucer;
	public Transform PrefabMenuItem;
	public Transform PrefabDebugMarker;

	[Header("Audio")]
	public AudioSource AudioMusicTheme;
	public AudioSource AudioAmbient;
	public AudioSource AudioShipEngineNoise;
	public AudioSource AudioShipWeapon;
	public AudioSource AudioShipDamage;
	public AudioSource AudioShipHitByLaser;
	public AudioSource AudioShipAirlockOpen;
	public AudioSource AudioShipAirlockClosed;
	public AudioSource AudioShipSystemsOn;
	public AudioSource AudioShipSystemsOff;
	public AudioSource AudioShipMessage;
	public AudioSource AudioShipMessageError;
	public AudioSource[] AudioPilotWorldStep;
	public AudioSource AudioPilotAirlockStep;
	public AudioSource AudioPilotKnock;
	public AudioSource AudioPilotRangeLong;
	public AudioSource AudioPilotRangeShort;
	public AudioSource AudioEnergyAlarm;
	public AudioSource AudioLaunchDoorsOpen;
	public AudioSource AudioMenuMove;
	public AudioSource AudioMenuUp;
	public AudioSource AudioMenuDown;
	public AudioSource AudioMenuBad;
	public AudioSource AudioTurretLock;
	public AudioSource AudioTurretLockComplete;
	public AudioSource AudioSaucer;
	public AudioSource AudioSaucerEngine;

	[Header("Debug")]
	public Canvas DebugCanvas;
	public Text DebugTextLeft;
	public Text DebugTextRight;
	public Image DebugRTexTerrainGen;
	public Image DebugRTexTerrainSplatA;
	public Image DebugRTexTerrainSplatB;
	public Image DebugRTexTerrainSplatC;
	public Image DebugRTexTerrainSplatD;
	public GameObject DebugTerrainTextureGroup;
	public GameObject DebugRadarMapFullGroup;
	public GameObject DebugWorldEdge;

	[Header("Materials")]
	public Material MaterialHudDotOff;
	public Material MaterialHudDotOnYellow;
	public Material MaterialHudDotOnWhite;

	[Header("Gameplay")]
	public int WorldLevel = 1;
	/// <summary>
	/// Overwritten by PrepareLevel from the level table, so the inspector value only matters before
	/// a level is prepared.
	/// </summary>
	public int WorldTurretKeepCount = 32;
	public int WorldPilotKeepCount = 16;
	public int WorldPilotsNeededCount = 3;
	/// <summary>
	/// Minimum and maximum speed set the 0..1 range of the flying energy drain, and ShipMaxSpeed
	/// also scales the ten thrust dots.
	/// </summary>
	public float ShipMinSpeed = 1f;
	public float ShipMaxSpeed = 10f;
	public float ShipVelocity = 2f;
	/// <summary>
	/// Clearance kept above the sampled terrain; collision pushes the camera back to it and
	/// GroundHeight includes it.
	/// </summary>
	public float ShipMinimumAltitude = 0.15f;
	public float ShipMaxEnergy = 5000f;
	/// <summary>
	/// Seconds until the next saucer spawn attempt; ClearLevel resets it to 80 and PrepareLevel
	/// overrides it.
	/// </summary>
	public float SaucerSpawnCooldown = 80f;
	public bool ShipSystemsOn = true;
	public Vector3 ShipOriginalCameraAngle = new Vector3(0, 0, 0);

	[Header("State")]
	public float ShipEnergy = 5000f;
	public int StatScore;
	public int StatPilotsRescued;
	public int StatEnemiesDestroyed;
	public float ShipFlightScoreCooldown;
	public float ShipWeaponCooldown;
	/// <summary>
	/// Fraction of the remaining gap per second by which the active controls ease toward the
	/// inputs.
	/// </summary>
	public float ControlStep = 2f;
	/// <summary>
	/// Firing needs this below 5; ProcessCooldowns lowers it by one per second.
	/// </summary>
	public float ShipWeaponHeat;
	public float ShipLockDotsRandomCooldown;
	public float ShipDamageCooldown = 0f;
	public float TerrainCollideDamageCooldown = 0f;
	public float CockpitTextGoodMessageCooldown = 0f;
	public float CockpitTextBadMessageCooldown = 0f;
	public float CockpitTextGoodMessageFlashCooldown = 0f;
	public float CockpitTextBadMessageFlashCooldown = 0f;
	public float LaunchDoorLevelChangeCooldown = 0f;
	public float TurretFireSharedCooldown = 0f;
	public bool InputVelocityEnabled = true;
	public bool ShipAirlockOpen = false;
	public bool ShipDestroyed = false;
	public bool ShipCrashed = false;
	/// <summary>
	/// Shake amplitude in degrees, capped at 15 by JitterShip and decayed in ProcessCooldowns.
	/// </summary>
	public float ShipJitter;
	public float ShipJitterFalloff;
	public float ShipActiveYaw = 0f;
	public float ShipActivePitch = 0f;
	public float ShipActiveRoll = 0f;
	public float ShipActiveVerticalThrust = 0f;
	public float ShipActiveLateralThrust = 0f;
	public float InputYaw = 0f;
	public float InputRoll = 0f;
	public float InputPitch = 0f;
	public float InputVerticalThrust = 0f;
	public float InputLateralThrust = 0f;
	public float InputVelocity = 0f;
	public int TurretLockStage = 0;
	public float NearestPopulatedShipRange = 0f;
	public float NearestSaucerRange = 0f;
	public EntityCrashedShipScript NearestPopulatedShip = null;
	public EntitySaucerScript NearestSaucer = null;
	/// <summary>
	/// Set in ProcessCockpitMeters each frame; GroundHeight already includes ShipMinimumAltitude.
	/// </summary>
	public float CameraHeight = 0;
	public float GroundHeight = 0;
	public float GroundDistance = 0;
	public float RelativeCameraHeight = 0;
	/// <summary>
	/// Recomputed at the end of each frame in ProcessVariables and applied to the camera in
	/// ProcessShipControls on the following frame.
	/// </summary>
	public Vector3 JitterRotation;
	public float LaunchTunnelLightChangeCooldown = 0;
	public int LaunchTunnelLightState = 1;
	public bool TakeScreenshot = false;
	public bool EnableTerrainCollision = true;
	public bool EnableAltitudeFade = true;
	public bool EnableFog = true;
	public bool EnableShipSpeedLimits = true;

	/// <summary>
	/// Frame counter state behind the FPS readout in the debug text.
	/// </summary>
	private int fpsFrameCount;
	private float fpsFrameTime;
	private float fpsCurrent;
	private TerrainGenerator terrainGenerator;

	/// <summary>
	/// Backing field read directly inside the class; assignments that should run Exit and Enter go
	/// through ActiveMode instead.
	/// </summary>
	private Mode activeMode;
	public LaunchTunnelLightHandler LaunchTunnelLightsHandler;

	public TerrainGenerator TerrainGen => terrainGenerator;
	public Mode ActiveMode {
		get {
			return activeMode;
		}
		// Exit and Enter failures are only logged, so the switch always completes and the new mode
		// stays active even if its Enter threw.
		set {
			Debug.Log($"Switching to mode '{value.GetType().Name}'");
			if (activeMode != null) {
				try {
					activeMode.Exit();
				} catch (Exception e) {
					Debug.Log($"Error while exiting mode '{activeMode.GetType().Name}': {e}");
				}
			}
			activeMode = value;
			try {
				activeMode.Enter();
			} catch (Exception e) {
				Debug.Log($"Error while entering mode '{value.GetType().Name}': {e}");
			}
		}
	}

	/// <summary>
	/// Start adds the launch tunnel light handler here.
	/// </summary>
	public List<Handler> Handlers = new List<Handler>();

	// Use this for initialization
	void Start() {
		// Each setup step sits in its own try, so a failure in terrain generation, version text or
		// argument scanning is logged and the later steps still run.
		try {
			terrainGenerator = new TerrainGenerator(this);
		} catch (Exception e) {
			Debug.Log($"Start: Terrain Generator: Error: {e.Message}");
		}
		try {
			TitleVersionText.text = $"Version {Common.Version}";
			RunConsoleCommand("version");
		} catch (Exception e) {
			Debug.Log($"Start: Console Version: Error: {e.Message}");
		}
		try {
			// A "-debug" argument anywhere on the command line turns on Common.DebugMode, which
			// unlocks the console key, the time-scale keys and fast-forwarding the day.
			string[] argv = Environment.GetCommandLineArgs();
			foreach (string arg in argv) {
				if (arg == "-debug") {
					Common.DebugMode = true;
				}
			}
		} catch (Exception e) {
			Debug.Log($"Start: Command Line Args: Error: {e.Message}");
		}

		// LoadingMode is entered after DebugMode is known and outside any try; the tunnel light
		// handler is created after this switch, so LoadingMode's Enter runs before the handler
		// exists.
		ActiveMode = new LoadingMode(this);
		Handlers.Add(LaunchTunnelLightsHandler = new LaunchTunnelLightHandler(this));
	}

	// Update is called once per frame
	void Update() {

		// The flag is set by F9, sshot or sshotat and consumed at the top of the next frame; the
		// file name uses local time formatted with the invariant culture.
		if (TakeScreenshot) {
			TakeScreenshot = false;
			string imagePath = Path.Combine(Application.persistentDataPath, "screenshot-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + ".png");
			ScreenCapture.CaptureScreenshot(imagePath);
		}

		// Counts frames until a full second of deltaTime has built up, then publishes the count,
		// e.g. 58 frames over 1.01 s shows 58; the excess beyond one second is dropped.
		fpsFrameTime += Time.deltaTime;
		fpsFrameCount++;
		if (fpsFrameTime >= 1) {
			fpsCurrent = fpsFrameCount;
			fpsFrameCount = 0;
			fpsFrameTime = 0;
		}

		// These run before menu handling, so they still advance on the frame a pause or console
		// key is pressed; cooldowns, sky and entities check the mode's Allow flags themselves, HUD
		// and dust do not.
		ProcessCooldowns();
		ProcessSky();
		ProcessHud();
		ProcessWorld();
		ProcessEntities();

		// On the frame pause or console is entered, the stored camera angle is cleared so
		// ProcessInputs will not snap rotation back, and the rest of the frame is skipped.
		if (ProcessMenus()) {
			ShipOriginalCameraAngle = new Vector3(0,0,0);
			return;
		}

		// Order matters here: ProcessInputs zeroes the inputs and undoes last frame's jitter, the
		// mode's Update then fills the inputs, and ProcessShipControls consumes them.
		ProcessInputs();

		ActiveMode.Update();
		
		ProcessShipControls();

		ActiveMode.UpdateAudio();
		// Master and music volumes are reapplied from settings every frame, so option changes take
		// effect immediately.
		AudioListener.volume = WorldSettings.Audio.MasterVolume;
		AudioMusicTheme.volume = WorldSettings.Audio.MusicVolume;
		// Runs after the ship has moved: the new jitter is used by next frame's controls, while
		// the cockpit meters below already see the fresh lock stage.
		ProcessVariables();
		ProcessCockpitMeters();
		UpdateDebugText();
	}

	/// <summary>
	/// Rebuilds derived values: the highest LockLevel among turret entities (0 with none), a random
	/// jitter whose x and y lie within ±ShipJitter/2 degrees, and the camera's height above the
	/// sampled terrain.
	/// </summary>
	void ProcessVariables() {
		// Find max turret lock level
		TurretLockStage = 0;
		foreach (WorldEntity e in Entities) {
			if (e.Behaviour is EntityTurretScript) {
				TurretLockStage = Mathf.Max(TurretLockStage, ((EntityTurretScript)e.Behaviour).LockLevel);
			}
		}
		JitterRotation = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * ShipJitter, UnityEngine.Random.Range(-0.5f, 0.5f) * ShipJitter, 0);
		GroundDistance = PrimaryCamera.transform.position.y - TerrainMain.SampleHeight(PrimaryCamera.transform.position);
	}

	/// <summary>
	/// Unclamped linear interpolation; a p outside 0..1 extrapolates. Example: Blend(1, 0.5, 0.471)
	/// gives about 0.765.
	/// </summary>
	float Blend(float a, float b, float p) {
		return a + (b - a) * p;
	}

	/// <summary>
	/// Blends all four channels, alpha included, with the same p.
	/// </summary>
	Color BlendColors(Color a, Color b, float p) {
		return new Color(Blend(a.r, b.r, p), Blend(a.g, b.g, p), Blend(a.b, b.b, p), Blend(a.a, b.a, p));
	}

	// Blend between night/dawn/day/dusk
	float BlendStarAlpha(float dayProgress) {
		// Night and full day are tested first, so the blends below only see dawn (0.111..0.43] and
		// dusk [0.70..0.99) with default offsets. Example at 0.2: Night->Dawn, p = 0.089 / 0.189 ≈
		// 0.471, alpha = 1 + (0.5 − 1) × 0.471 ≈ 0.765.
		if (dayProgress <= SkyNightDawnOffset || dayProgress >= SkyNightDuskOffset) {
			// Night
			return StarAlphaNight;
		}
		if (dayProgress > SkyDawnDayOffset && dayProgress < SkyDayDuskOffset) {
			// Day
			return StarAlphaDay;
		}
		// Blend
		if (dayProgress <= SkyDawnOffset) {
			// Night->Dawn
			return Blend(StarAlphaNight, StarAlphaDawn, (dayProgress - SkyNightDawnOffset) / (SkyDawnOffset - SkyNightDawnOffset));
		}
		if (dayProgress <= SkyDawnDayOffset) {
			// Dawn->Day
			return Blend(StarAlphaDawn, StarAlphaDay, (dayProgress - SkyDawnOffset) / (SkyDawnDayOffset - SkyDawnOffset));
		}
		// Dusk->Night is tested before Day->Dusk because both conditions hold past SkyDuskOffset;
		// in the other order the Day->Dusk branch would catch these values with p above 1.
		if (dayProgress >= SkyDuskOffset) {
			// Dusk->Night
			return Blend(StarAlphaDusk, StarAlphaNight, (dayProgress - SkyDuskOffset) / (SkyNightDuskOffset - SkyDuskOffset));
		}
		if (dayProgress >= SkyDayDuskOffset) {
			// Day->Dusk
			return Blend(StarAlphaDay, StarAlphaDusk, (dayProgress - SkyDayDuskOffset) / (SkyDuskOffset - SkyDayDuskOffset));
		}
		// With the default rising offsets every finite value is caught above; this fallback gives
		// 1 when the integer part of the progress is even and 0 otherwise.
		return ((int)dayProgress) % 2 == 0 ? 1 : 0;
	}

	// Blend between night/dawn/day/dusk
	Color BlendSkyColors(float dayProgress) {
		// Same branch layout as BlendStarAlpha. Example at 0.75: past 0.700 but before 0.795, so
		// Day->Dusk, p = 0.05 / 0.095 ≈ 0.526, taking green from 0.5 toward 0.25 to about 0.368
		// with red 1 and blue 0.
		if (dayProgress <= SkyNightDawnOffset || dayProgress >= SkyNightDuskOffset) {
			// Night
			return SkyNightColor;
		}
		if (dayProgress > SkyDawnDayOffset && dayProgress < SkyDayDuskOffset) {
			// Day
			return SkyDayColor;
		}
		// Blend
		if (dayProgress <= SkyDawnOffset) {
			// Night->Dawn
			return BlendColors(SkyNightColor, SkyDawnColor, (dayProgress - SkyNightDawnOffset) / (SkyDawnOffset - SkyNightDawnOffset));
		}
		if (dayProgress <= SkyDawnDayOffset) {
			// Dawn->Day
			return BlendColors(SkyDawnColor, SkyDayColor, (dayProgress - SkyDawnOffset) / (SkyDawnDayOffset - SkyDawnOffset));
		}
		if (dayProgress >= SkyDuskOffset) {
			// Dusk->Night
			return BlendColors(SkyDuskColor, SkyNightColor, (dayProgress - SkyDuskOffset) / (SkyNightDuskOffset - SkyDuskOffset));
		}
		if (dayProgress >= SkyDayDuskOffset) {
			// Day->Dusk
			return BlendColors(SkyDayColor, SkyDuskColor, (dayProgress - SkyDayDuskOffset) / (SkyDuskOffset - SkyDayDuskOffset));
		}
		// Fallback for values no branch caught: pure green when the integer part is even, black
		// otherwise.
		return new Color(0, ((int)dayProgress) % 2 == 0 ? 1 : 0, 0);
	}

	/// <summary>
	/// Uses the sun offsets. At 0.70 the sun is already in Day-&gt;Dusk, p = (0.70 − 0.694) / 0.021
	/// ≈ 0.286, while the sky at 0.70 enters Day-&gt;Dusk with p = 0 and so still shows its day
	/// color.
	/// </summary>
	Color BlendSunColors(float dayProgress) {
		if (dayProgress <= SunNightDawnOffset || dayProgress >= SunNightDuskOffset) {
			// Night
			return SunNightColor;
		}
		if (dayProgress > SunDawnDayOffset && dayProgress < SunDayDuskOffset) {
			// Day
			return SunDayColor;
		}
		// Blend
		if (dayProgress <= SunDawnOffset) {
			// Night->Dawn
			return BlendColors(SunNightColor, SunDawnColor, (dayProgress - SunNightDawnOffset) / (SunDawnOffset - SunNightDawnOffset));
		}
		if (dayProgress <= SunDawnDayOffset) {
			// Dawn->Day
			return BlendColors(SunDawnColor, SunDayColor, (dayProgress - SunDawnOffset) / (SunDawnDayOffset - SunDawnOffset));
		}
		if (dayProgress >= SunDuskOffset) {
			// Dusk->Night
			return BlendColors(SunDuskColor, SunNightColor, (dayProgress - SunDuskOffset) / (SunNightDuskOffset - SunDuskOffset));
		}
		if (dayProgress >= SunDayDuskOffset) {
			// Day->Dusk
			return BlendColors(SunDayColor, SunDuskColor, (dayProgress - SunDayDuskOffset) / (SunDuskOffset - SunDayDuskOffset));
		}
		return new Color(0, ((int)dayProgress) % 2 == 0 ? 1 : 0, 0);
	}

	/// <summary>
	/// Draws one candidate, then up to tries − 1 more until posMatchFunc accepts one, and returns
	/// the last candidate whether it matched or not; with tries = 3 the generator runs at most
	/// three times, with tries ≤ 1 the first draw comes back unchecked.
	/// </summary>
	Vector3 FindMatchingPosition(int tries, Func<Vector3> posGenFunc, Func<Vector3, bool> posMatchFunc) {
		Vector3 pos = posGenFunc();
		while (--tries > 0 && !posMatchFunc(pos = posGenFunc())) { }
		return pos;
	}

	/// <summary>
	/// Wraps x and z across a 200-unit world spanning −100..100 with one shift of 200, so 101
	/// becomes −99 and −130 becomes 70; y is left alone.
	/// </summary>
	public Vector3 ClampVectorToWorld(Vector3 input) {
		return new Vector3(
			input.x < -100 ? input.x + 200 : (input.x > 100 ? input.x - 200 : input.x),
			input.y,
			input.z < -100 ? input.z + 200 : (input.z > 100 ? input.z - 200 : input.z)
		);
	}

	/// <summary>
	/// Raises y to the terrain height at that x and z when the point lies underground; points above
	/// ground are unchanged.
	/// </summary>
	public Vector3 ClampVectorToTerrainHeight(Vector3 input) {
		return new Vector3(
			input.x,
			Mathf.Max(input.y, TerrainMain.SampleHeight(input)),
			input.z
		);
	}

	/// <summary>
	/// Zero or below counts as expired, matching the clamp-to-zero in Cooldown.
	/// </summary>
	public bool IsCool(float cooldown) {
		return cooldown <= 0;
	}

	/// <summary>
	/// Counts down by this frame's deltaTime and clamps at 0. It returns true whenever the value
	/// passes below 0, which also happens every frame once it is already 0, so callers that act on
	/// the result must reload the timer, as saucer spawning does.
	/// </summary>
	public bool Cooldown(ref float cooldown) {
		cooldown -= Time.deltaTime;
		if (cooldown < 0) {
			cooldown = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds to the shake and caps it at 15; ProcessCooldowns decays it again.
	/// </summary>
	public void JitterShip(float amount) {
		ShipJitter = Mathf.Min(15, ShipJitter + amount);
	}

	/// <summary>
	/// Energy can go negative here; the destroyed check in ProcessShipControls, which runs only in
	/// atmosphere modes, latches that. The 0.25 s timer switches the cockpit light and overlay to
	/// damage colors until it expires.
	/// </summary>
	public void DamageShip(float amount, bool enemy) {
		ShipEnergy -= amount;
		ShipDamageCooldown = 0.25f;
		Common.PlaySound(AudioShipDamage);
		if (enemy) {
			Common.PlaySound(AudioShipHitByLaser);
		}
	}

	/// <summary>
	/// Echoes to the console in blue and shows the cockpit text for 4 s; the 1 s flash timer makes
	/// ProcessCooldowns fade the text from white to its message color.
	/// </summary>
	public void ShowGoodMessage(string message) {
		PrintConsole("<color=blue>{0}</color>", message);
		CockpitTextGoodMessage.GetComponent<Text>().text = message;
		CockpitTextGoodMessage.gameObject.SetActive(true);
		CockpitTextGoodMessageFlashCooldown = 1f;
		CockpitTextGoodMessageCooldown = 4f;
		Common.PlaySound(AudioShipMessage);
	}

	/// <summary>
	/// Same as ShowGoodMessage with the red console tag, the bad text element and the error sound.
	/// </summary>
	public void ShowBadMessage(string message) {
		PrintConsole("<color=red>{0}</color>", message);
		CockpitTextBadMessage.GetComponent<Text>().text = message;
		CockpitTextBadMessage.gameObject.SetActive(true);
		CockpitTextBadMessageFlashCooldown = 1f;
		CockpitTextBadMessageCooldown = 4f;
		Common.PlaySound(AudioShipMessageError);
	}

	void ProcessCooldowns() {
		// When the mode disallows cooldowns, every timer here freezes, including message hiding,
		// jitter decay, damage lighting and saucer spawning.
		if (!activeMode.AllowProcessCooldowns) {
			return;
		}
		Cooldown(ref ShipWeaponCooldown);
		Cooldown(ref ShipWeaponHeat);
		Cooldown(ref ShipLockDotsRandomCooldown);
		Cooldown(ref TerrainCollideDamageCooldown);
		Cooldown(ref LaunchDoorLevelChangeCooldown);
		Cooldown(ref TurretFireSharedCooldown);
		Cooldown(ref CockpitTextGoodMessageCooldown);
		Cooldown(ref CockpitTextGoodMessageFlashCooldown);
		// p is one minus the flash time left: with 1 s left the text is white, at 0.5 s it is
		// halfway, and at 0 it shows the full message color.
		CockpitTextGoodMessage.GetComponent<Text>().color = BlendColors(Color.white, CockpitTextGoodMessageColor, 1.0f - CockpitTextGoodMessageFlashCooldown);
		if (CockpitTextGoodMessageCooldown <= 0) {
			CockpitTextGoodMessage.gameObject.SetActive(false);
		}
		Cooldown(ref CockpitTextBadMessageCooldown);
		Cooldown(ref CockpitTextBadMessageFlashCooldown);
		CockpitTextBadMessage.GetComponent<Text>().color = BlendColors(Color.white, CockpitTextBadMessageColor, 1.0f - CockpitTextBadMessageFlashCooldown);
		if (CockpitTextBadMessageCooldown <= 0) {
			CockpitTextBadMessage.gameObject.SetActive(false);
		}
		// Every 0.025 s the jitter shrinks by 10%, with a floor of 0.0001; from the cap of 15 it
		// falls to about 0.22 after one second, since 0.9^40 ≈ 0.0148.
		Cooldown(ref ShipJitterFalloff);
		if (IsCool(ShipJitterFalloff)) {
			ShipJitter *= 0.9f;
			if (ShipJitter <= 0.0001f) {
				ShipJitter = 0.0001f;
			}
			ShipJitterFalloff = 0.025f;
		}
		// The damage colors hold exactly while the timer set by DamageShip is running; afterwards
		// the normal colors are restored every frame.
		Cooldown(ref ShipDamageCooldown);
		if (ShipDamageCooldown <= 0) {
			ShipDamageCooldown = 0;
			CockpitInternalLight.color = CockpitLightColorNoDamage;
			CockpitInternalLight.intensity = CockpitLightIntensityNoDamage;
			CockpitOverlay.GetComponent<Image>().color = CockpitOverlayColorNoDamage;
		} else {
			CockpitInternalLight.color = CockpitLightColorDamage;
			CockpitInternalLight.intensity = CockpitLightIntensityDamage;
			CockpitOverlay.GetComponent<Image>().color = CockpitOverlayColorDamage;
		}
		
		// Handle spawning random saucers into world
		if (Cooldown(ref SaucerSpawnCooldown)) {
			if (ShipSystemsOn && !ShipDestroyed) {
				if (Entities.Count(e => e.Behaviour is EntitySaucerScript) == 0 && WorldLevel >= 4) {
					// Saucer can be spawned
					float x = float.MinValue;
					float y = float.MinValue;
					float z = float.MinValue;
					while (x == float.MinValue || Mathf.Abs((new Vector3(x, y, z) - PrimaryCamera.transform.position).magnitude) < 100) {
						x = UnityEngine.Random.Range(-100f, 100f);
						y = 80f;
						z = UnityEngine.Random.Range(-100f, 100f);
					}
					CreateSaucer(new Vector3(x, y, z));
				}
			}
			SaucerSpawnCooldown = Common.ByLevel(WorldLevel, Common.SaucerSpawnDelay);
		}
	}

	/// <summary>
	/// Looks up the style name in Common.HudStyles, falling back to 0 when unknown. Style 0 shows
	/// the cockpit mesh and frame, 1 the mesh alone, 2 the flat panel and 3 the wide panel; every
	/// style except 5 keeps the common panel.
	/// </summary>
	void ProcessHud() {
		string style = WorldSettings.Graphics.HudStyle;
		int styleIndex = Common.IndexOf(Common.HudStyles, style);
		if (styleIndex == -1) {
			styleIndex = 0;
		}
		CockpitMesh.SetActive(styleIndex == 0 || styleIndex == 1);
		CockpitMeshFrame.SetActive(styleIndex == 0);
		HudFlatPanel.SetActive(styleIndex == 2);
		HudWidePanel.SetActive(styleIndex == 3);
		HudCommonPanel.SetActive(styleIndex != 5);
	}

	/// <summary>
	/// Dust objects follow the graphics setting every frame, so toggling it needs no restart.
	/// </summary>
	void ProcessWorld() {
		foreach (var item in DustAll) {
			item.SetActive(WorldSettings.Graphics.Dust);
		}
	}

	void ProcessSky() {
		if (!activeMode.AllowProcessSky) {
			return;
		}
		// In debug mode, holding N runs the day 20 times faster; the day restarts at 0 instead of
		// carrying the excess over.
		TimeSpeedMultiplier = Common.DebugMode && Input.GetKey(KeyCode.N) ? 20f : 1f;
		TimeOfDay += Time.deltaTime * TimeSpeedMultiplier;
		if (TimeOfDay >= DayLength) {
			TimeOfDay = 0f;
		}
		// Fraction of the day, e.g. 270 of 540 gives 0.5, which lies inside both the sky's and the
		// sun's day windows.
		float dayProgress = TimeOfDay / DayLength;
		SunVector = SunLight.transform.eulerAngles;

		// Star transparency
		StarAlpha = BlendStarAlpha(dayProgress);

		// Sky color
		SkyColor = BlendSkyColors(dayProgress);

		// Sun color
		SunColor = BlendSunColors(dayProgress);
		SunLight.color = SunColor;

		// The overlay uses the sky color with alpha (y − 15) / 20 clamped to 0..1, so it is half
		// opaque at height 25 and opaque from 35. In atmosphere modes it is only rewritten above
		// 15, keeping its last value lower down; with the fade disabled its alpha is forced to 0.
		if (EnableAltitudeFade) {
			if (activeMode.AllowAutoViewOverlayColor) {
				if (IsInAtmosphere()) {
					if (PlayerPosition.y > 15) {
						CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(SkyColor.r, SkyColor.g, SkyColor.b, Mathf.Clamp((PlayerPosition.y - 15) / 20f, 0f, 1f));
					}
				} else {
					CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(SkyColor.r, SkyColor.g, SkyColor.b, Mathf.Clamp((PlayerPosition.y - 15) / 20f, 0f, 1f));
				}
			}
		} else {
			CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(SkyColor.r, SkyColor.g, SkyColor.b, 0f);
		}
	}

	void ProcessInputs() {
		// Without -debug the time scale is forced back to 1 every frame; in debug mode Tab runs
		// the game 5 times faster and F3 at one tenth speed.
		if (Common.DebugMode) {
			// Debug speedup
			Time.timeScale = Input.GetKey(KeyCode.Tab) ? 5 : (Input.GetKey(KeyCode.F3) ? 0.1f : 1);
		} else {
			Time.timeScale = 1;
		}

		// Take screenshot
		if (Input.GetKey(KeyCode.F9)) {
			// Holding F9 sets the flag on every frame it is held, giving one capture per frame.
			TakeScreenshot = true;
		}

		// Turn off sounds by default, as they'll be turned on if needed
		if (activeMode.AllowSoundLoops) {
			AudioShipEngineNoise.volume = 0;
			AudioAmbient.volume = 0;
		}

		// Restores the rotation stored before last frame's jitter, so the shake moves the view
		// without building up in the heading. A zero angle counts as nothing stored, which is also
		// what the menu path writes.
		if (ShipOriginalCameraAngle.x != 0 || ShipOriginalCameraAngle.y != 0 || ShipOriginalCameraAngle.z != 0) {
			PrimaryCamera.transform.rotation = Quaternion.Euler(ShipOriginalCameraAngle);
		}

		// The mode's Update must set the inputs again every frame; a mode that sets none lets the
		// active controls ease back to neutral.
		InputYaw = 0f;
		InputRoll = 0f;
		InputPitch = 0f;
		InputVerticalThrust = 0f;
		InputLateralThrust = 0f;
		InputVelocity = 0f;
	}

	void ProcessShipControls() {
		if (!activeMode.AllowProcessShipControls) {
			return;
		}
		// Automatic ship control override
		if (IsInAtmosphere() && ShipDestroyed) {
			// Ship is crashing
			float pitchTilt = (PrimaryCamera.transform.position + PrimaryCamera.transform.forward + PrimaryCamera.transform.up).y - PrimaryCamera.transform.position.y;
			// pitchTilt is the height of the point one unit forward plus one unit up, relative to
			// the camera; rollTilt is that of the point one unit right. Their signs pick pitch and
			// roll inputs of ±0.2 with ±0.2 noise. Copying ShipVelocity into InputVelocity holds
			// the speed, so the destroyed ship drifts down with random yaw and sideways push.
			float rollTilt = (PrimaryCamera.transform.position + PrimaryCamera.transform.right).y - PrimaryCamera.transform.position.y;
			if (pitchTilt > 0) {
				InputPitch = 0.2f + UnityEngine.Random.Range(-0.2f, 0.2f);
			} else if (pitchTilt < 0) {
				InputPitch = -0.2f + UnityEngine.Random.Range(-0.2f, 0.2f);
			}
			if (rollTilt > 0) {
				InputRoll = -0.2f + UnityEngine.Random.Range(-0.2f, 0.2f);
			} else if (rollTilt < 0) {
				InputRoll = 0.2f + UnityEngine.Random.Range(-0.2f, 0.2f);
			}
			InputYaw = UnityEngine.Random.Range(-0.5f, 0.5f);
			InputVerticalThrust = UnityEngine.Random.Range(-0.5f, 0f);
			InputLateralThrust = UnityEngine.Random.Range(-0.5f, 0.5f);
			InputVelocity = ShipVelocity;
		}

		// Ship control
		if (!ShipCrashed) {
			// Each control moves ControlStep × deltaTime of the remaining gap per frame: at 2 and
			// 60 fps that is 1/30, so a step input is about 64% reached after half a second.
			ShipActiveRoll = Mathf.Lerp(ShipActiveRoll, InputRoll, ControlStep * Time.deltaTime);
			ShipActiveYaw = Mathf.Lerp(ShipActiveYaw, InputYaw, ControlStep * Time.deltaTime);
			ShipActivePitch = Mathf.Lerp(ShipActivePitch, InputPitch, ControlStep * Time.deltaTime);
			ShipActiveVerticalThrust = Mathf.Lerp(ShipActiveVerticalThrust, InputVerticalThrust, ControlStep * Time.deltaTime);
			ShipActiveLateralThrust = Mathf.Lerp(ShipActiveLateralThrust, InputLateralThrust, ControlStep * Time.deltaTime);
			// Speed changes at a fixed 1.6 units per second toward InputVelocity, so it settles
			// within one frame's step of the target; disabling velocity input stops the ship at
			// once.
			if (InputVelocityEnabled) {
				if (InputVelocity > ShipVelocity) {
					ShipVelocity += 1.6f * Time.deltaTime;
				} else if (InputVelocity < ShipVelocity) {
					ShipVelocity -= 1.6f * Time.deltaTime;
				}
			} else {
				ShipVelocity = 0;
			}

			// An active value of 1 turns the camera 25 degrees per second about its own pitch, yaw
			// or roll axis.
			PrimaryCamera.transform.Rotate(new Vector3(
				ShipActivePitch * 25 * Time.deltaTime,
				ShipActiveYaw * 25 * Time.deltaTime,
				ShipActiveRoll * 25 * Time.deltaTime
			));
			// Moves in world space along the camera's own forward, up and right vectors, by
			// ShipVelocity and the two thrust values per second.
			PrimaryCamera.transform.Translate(
				((PrimaryCamera.transform.forward * ShipVelocity) +
				(PrimaryCamera.transform.up * ShipActiveVerticalThrust) +
				(PrimaryCamera.transform.right * ShipActiveLateralThrust)) * Time.deltaTime,
				Space.World
			);

			// The viewscreen camera copies the pose after movement, and the horizon camera and
			// cockpit copy the rotation, so they all match the primary view this frame.
			ViewscreenCamera.transform.position = PrimaryCamera.transform.position;
			ViewscreenCamera.transform.rotation = PrimaryCamera.transform.rotation;

			ArtificialHorizonCamera.transform.rotation = PrimaryCamera.transform.rotation;
			Cockpit.transform.rotation = PrimaryCamera.transform.rotation;
			// With cockpit motion on, the mesh tilts and shifts slightly with the active controls;
			// both branches add the jitter rotation.
			if (WorldSettings.Graphics.CockpitMotion) {
				CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0) + JitterRotation + new Vector3(ShipActiveRoll * 1, ShipActiveYaw * 1, ShipActivePitch * 1));
				CockpitMesh.transform.localPosition = new Vector3(ShipActiveYaw * 0.125f, -2.95f + ShipActivePitch * 0.125f, 6.35f);
			} else {
				CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0) + JitterRotation);
				CockpitMesh.transform.localPosition = new Vector3(0, -2.95f, 6.35f);
			}

			// Radar
			if (IsInAtmosphere()) {
				RadarCamera.transform.localPosition = new Vector3(PrimaryCamera.transform.position.x / 100f * 8, PrimaryCamera.transform.position.z / 100f * 8, -10f);
			} else {
				RadarCamera.transform.localPosition = new Vector3(0, -32, -10f);
			}
			RadarCamera.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -PrimaryCamera.transform.rotation.eulerAngles.y));
			RadarMapPlayerMarker.transform.localPosition = new Vector3(PlayerPosition.x / 100f * 80f, PlayerPosition.z / 100f * 80f, -1f);
			RadarMapPlayerMarker.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -PrimaryCamera.transform.rotation.eulerAngles.y));
		}

		// Check terrain collision
		if (IsInAtmosphere()) {
			// Terrain collision
			if (EnableTerrainCollision) {
				// Whenever the camera is below terrain plus ShipMinimumAltitude it is pushed back
				// up to that clearance. A destroyed ship crashes on its first contact, guarded by
				// ShipCrashed: one message, one explosion, full jitter and zero speed. After that,
				// the control block above is skipped.
				if (PrimaryCamera.transform.position.y < TerrainMain.SampleHeight(PrimaryCamera.transform.position) + ShipMinimumAltitude) {
					if (ShipDestroyed) {
						PrimaryCamera.transform.position = new Vector3(PrimaryCamera.transform.position.x, TerrainMain.SampleHeight(PrimaryCamera.transform.position) + ShipMinimumAltitude, PrimaryCamera.transform.position.z);
						if (!ShipCrashed) {
							ShowBadMessage("Ship Crashed");
							ShipCrashed = true;
							CreateExplosion(PrimaryCamera.transform.position + PrimaryCamera.transform.forward * 0.05f, Quaternion.identity);
							ShipVelocity = 0;
							JitterShip(15f);
						}
					} else {
						PrimaryCamera.transform.position = new Vector3(PrimaryCamera.transform.position.x, TerrainMain.SampleHeight(PrimaryCamera.transform.position) + ShipMinimumAltitude, PrimaryCamera.transform.position.z);
						if (IsCool(TerrainCollideDamageCooldown)) {
							if (activeMode.AllowTerrainCollision) {
								// Damage scales with speed and repeats every 0.10–0.15 s while
								// scraping: at speed 5 of 10, each hit costs 25 energy.
								TerrainCollideDamageCooldown = 0.1f + UnityEngine.Random.Range(0f, 0.05f);
								DamageShip(ShipVelocity / ShipMaxSpeed * 50f, false);
								JitterShip(5);
							}
						}
					}
				}
			}

			// Systems draining
			if (ShipSystemsOn) {
				// Drain per second is a fraction of ShipMaxEnergy. Landed costs 0.0006837 × 5000 ≈
				// 3.42; flying goes from ≈ 2.56 at minimum speed to ≈ 12.8 at maximum (Mathf.Lerp
				// clamps t), so 5000 energy lasts about 390 s at top speed.
				ShipEnergy -= (activeMode.GetType() == typeof(LandedMode) ? 0.0006837f : Mathf.Lerp(0.0005129f, 0.002563f, (ShipVelocity - ShipMinSpeed) / (ShipMaxSpeed - ShipMinSpeed))) * ShipMaxEnergy * Time.deltaTime;
			}

			// Ship destruction
			if (ShipEnergy < 0 && !ShipDestroyed) {
				// Destruction latches once and starts the crash autopilot above; the actual crash
				// comes later, on terrain contact.
				ShipEnergy = 0;
				ShipDestroyed = true;
				ShowBadMessage("Ship Energy Depleted");
			}
			// Wraps only in atmosphere modes, keeping the camera inside the 200-unit square.
			PrimaryCamera.transform.position = ClampVectorToWorld(PrimaryCamera.transform.position);
		}
		// The rotation is stored before JitterRotation is added, which lets ProcessInputs remove
		// the shake next frame.
		ShipOriginalCameraAngle = PrimaryCamera.transform.rotation.eulerAngles;
		PrimaryCamera.transform.Rotate(JitterRotation);
	}

	/// <summary>
	/// True only for modes that derive from AtmosphereMode; IsSubclassOf is false for
	/// AtmosphereMode itself.
	/// </summary>
	public bool IsInAtmosphere() {
		return ActiveMode.GetType().IsSubclassOf(typeof(AtmosphereMode));
	}

	/// <summary>
	/// Both ship-side volumes are scaled by the effects setting and clamped to 0..1; the engine
	/// pitch is applied unscaled.
	/// </summary>
	public void SetAudioAmbientVolume(float volume) {
		AudioAmbient.volume = Mathf.Clamp(volume * WorldSettings.Audio.SoundEffectsVolume, 0f, 1f);
	}

	public void SetAudioShipEngine(float volume, float pitch) {
		AudioShipEngineNoise.pitch = pitch;
		AudioShipEngineNoise.volume = Mathf.Clamp(volume * WorldSettings.Audio.SoundEffectsVolume, 0f, 1f);
	}

	/// <summary>
	/// Pause is checked before the console, and both new modes keep the current one as their prior
	/// mode; true tells Update to skip the rest of the frame.
	/// </summary>
	bool ProcessMenus() {
		if (activeMode.AllowPauseMenu && Input.GetButtonDown("Pause")) {
			// Enter paused mode
			ActiveMode = new PausedMode(this, activeMode);
			return true;
		}
		if (Common.DebugMode && activeMode.AllowConsole && Input.GetKeyDown(KeyCode.BackQuote)) {
			// Enter console mode
			ActiveMode = new ConsoleMode(this, activeMode);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Splits on spaces with empty entries removed and lowercases only the command word; arguments
	/// keep their case, so "on" must be typed in lowercase. Any exception, such as an empty line
	/// with no argv[0] or an unparsable number, is caught and printed in red.
	/// </summary>
	public void RunConsoleCommand(string command) {
		try {
			string[] argv = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			command = argv[0].ToLower();
			// Arguments are the words after the command, so args.Length is the word count minus
			// one.
			string[] args = new string[argv.Length - 1];
			for (int i = 1; i < argv.Length; i++) {
				args[i - 1] = argv[i];
			}
			switch (command) {
				// Start runs this once, so the console opens with the version banner.
				case "version":
					PrintConsole("** Fractalus version <color=lime>" + Common.Version + "</color>");
					PrintConsole("Original by Lucasfilm Games © 1984");
					PrintConsole("Remade in 2010-2019 by Dalbedex's Software and Design www.velvinor.com");
					PrintConsole("---");
					break;
				case "help":
					PrintConsole("  despawn (entitytype)");
					PrintConsole("  loc");
					PrintConsole("  tp (x) (y) (z)");
					PrintConsole("  spawn (entitytype) [count] OR [x] [y] [z]");
					PrintConsole("  energy");
					PrintConsole("  damage (amount)");
					PrintConsole("  mode (newmode)");
					PrintConsole("  debug (on/off)");
					PrintConsole("  tpe (terrainpixelerror)");
					PrintConsole("  tbmd (terrainbasemapdistance)");
					PrintConsole("  version");
					break;
				case "loc":
					PrintConsole("Location: {0}", PrimaryCamera.transform.position);
					break;
				case "tp":
					if (args.Length != 3) {
						PrintConsole("<color=red>Usage:</color> tp (x) (y) (z)");
						break;
					}
					PrimaryCamera.transform.position = new Vector3(
						float.Parse(args[0], CultureInfo.InvariantCulture),
						float.Parse(args[1], CultureInfo.InvariantCulture),
						float.Parse(args[2], CultureInfo.InvariantCulture)
					);
					break;
				case "spawn":
					// Takes a type alone, a type and a count, or a type and x y z. A random point
					// above terrain is drawn for each spawn; with four arguments it is replaced by
					// the given point, lifted 0.5 above ground if below it.
					if (args.Length != 1 && args.Length != 2 && args.Length != 4) {
						PrintConsole("<color=red>Usage:</color> spawn (entitytype) [count] OR [x] [y] [z]");
						break;
					}
					int count = 1;
					if (args.Length == 2) {
						count = int.Parse(args[1]);
					}
					for (int i = 0; i < count; i++) {
						float x = UnityEngine.Random.Range(-100f, 100f);
						float y = UnityEngine.Random.Range(0, 40f);
						float z = UnityEngine.Random.Range(-100f, 100f);
						while (y <= TerrainMain.SampleHeight(new Vector3(x, 0, z))) {
							y = UnityEngine.Random.Range(0, 40f);
						}
						if (args.Length == 4) {
							x = float.Parse(args[1], CultureInfo.InvariantCulture);
							y = float.Parse(args[2], CultureInfo.InvariantCulture);
							z = float.Parse(args[3], CultureInfo.InvariantCulture);
							if (y < TerrainMain.SampleHeight(new Vector3(x, 0, z))) {
								y = TerrainMain.SampleHeight(new Vector3(x, 0, z)) + 0.5f;
							}
						}
						Vector3 pos = new Vector3(x, y, z);
						// Turret and ship ignore pos and run their own placement search;
						// PlaceNewTurret returns Vector3.zero without spawning when its search
						// fails, and that zero is what gets printed.
						switch (args[0]) {
							case "turret":
								pos = PlaceNewTurret(true);
								PrintConsole("Spawned turret at <color=lime>{0}</color>", pos);
								break;
							case "saucer":
								CreateSaucer(pos);
								PrintConsole("Spawned saucer at <color=lime>{0}</color>", pos);
								break;
							case "ship":
								pos = PlaceNewCrashedShip(true);
								PrintConsole("Spawned crashed ship at <color=lime>{0}</color>", pos);
								break;
							default:
								PrintConsole("Unknown entity type '{0}'", args[0]);
								break;
						}
					}
					break;
				// Iterates a copy of the list; the destroyed entities are dropped from Entities by
				// ProcessEntities, which removes any that report IsDestroyed.
				case "despawn":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> despawn (entitytype)");
						break;
					}
					switch (args[0]) {
						case "turret":
							int turrets = 0;
							foreach (WorldEntity e in Entities.ToArray()) {
								if (e.Behaviour is EntityTurretScript) {
									e.Destroy();
									turrets++;
								}
							}
							PrintConsole("Removed {0} turrets", turrets);
							break;
						case "saucer":
							int saucers = 0;
							foreach (WorldEntity e in Entities.ToArray()) {
								if (e.Behaviour is EntitySaucerScript) {
									e.Destroy();
									saucers++;
								}
							}
							PrintConsole("Removed {0} saucers", saucers);
							break;
						case "ship":
							int ships = 0;
							foreach (WorldEntity e in Entities.ToArray()) {
								if (e.Behaviour is EntityCrashedShipScript) {
									e.Destroy();
									ships++;
								}
							}
							PrintConsole("Removed {0} crashed ships", ships);
							break;
						default:
							PrintConsole("Unknown entity '{0}'", args[0]);
							break;
					}
					break;
				// With no argument the energy is refilled to the maximum; otherwise it is set to
				// the given value, without limits.
				case "energy":
					if (args.Length == 1) {
						ShipEnergy = float.Parse(args[0], CultureInfo.InvariantCulture);
					} else {
						ShipEnergy = ShipMaxEnergy;
					}
					PrintConsole("Energy = <color=green>" + ShipEnergy + "</color>");
					break;
				// An unknown mode name changes nothing and prints nothing; paused, options and
				// help keep the current mode as their prior mode.
				case "mode":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> mode (modename)");
						break;
					}
					switch (args[0]) {
						case "title":
							ActiveMode = new TitleMode(this);
							break;
						case "docked":
							ActiveMode = new DockedMode(this);
							break;
						case "dockexit":
							ActiveMode = new DockExitMode(this);
							break;
						case "dockentry":
							ActiveMode = new DockEntryMode(this);
							break;
						case "levelentry":
							ActiveMode = new LevelEntryMode(this);
							break;
						case "levelexit":
							ActiveMode = new LevelExitMode(this);
							break;
						case "landing":
							ActiveMode = new LandingMode(this);
							break;
						case "landed":
							ActiveMode = new LandedMode(this);
							break;
						case "launching":
							ActiveMode = new LaunchingMode(this);
							break;
						case "manual":
							ActiveMode = new ManualMode(this);
							break;
						case "loading":
							ActiveMode = new LoadingMode(this);
							break;
						case "paused":
							ActiveMode = new PausedMode(this, activeMode);
							break;
						case "options":
							ActiveMode = new OptionsMode(this, activeMode);
							break;
						case "help":
							ActiveMode = new HelpMode(this, activeMode);
							break;
					}
					break;
				// Applied as non-enemy damage, so only the general damage sound plays.
				case "damage":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> damage (amount)");
						break;
					}
					DamageShip(float.Parse(args[0], CultureInfo.InvariantCulture), false);
					break;
				case "debug":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> debug (on/off)");
						break;
					}
					DebugCanvas.gameObject.SetActive(args[0] == "on");
					break;
				case "edge":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> edge (on/off)");
						break;
					}
					DebugWorldEdge.gameObject.SetActive(args[0] == "on");
					break;
				// Turning the map on regenerates the debug textures each time, so they reflect the
				// current terrain.
				case "trmap":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> trmap (on/off)");
						break;
					}
					bool trenabled = args[0] == "on";
					DebugTerrainTextureGroup.gameObject.SetActive(trenabled);
					if (trenabled) {
						TerrainGen.GenerateDebugTextures();
					}
					break;
				case "rmap":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> rmap (on/off)");
						break;
					}
					DebugRadarMapFullGroup.gameObject.SetActive(args[0] == "on");
					break;
				case "altfade":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> altfade (on/off)");
						break;
					}
					EnableAltitudeFade = args[0] == "on";
					break;
				case "fog":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> fog (on/off)");
						break;
					}
					EnableFog = args[0] == "on";
					break;
				case "spdlimit":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> spdlimit (on/off)");
						break;
					}
					EnableShipSpeedLimits = args[0] == "on";
					break;
				case "tcol":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> tcol (on/off)");
						break;
					}
					EnableTerrainCollision = args[0] == "on";
					break;
				// Parsed as an integer and applied to every terrain in TerrainAll; tbmd below
				// follows the same pattern.
				case "tpe":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> tpe (value)");
						break;
					}
					foreach (var item in TerrainAll) {
						item.GetComponent<Terrain>().heightmapPixelError = int.Parse(args[0]);
					}
					break;
				case "tbmd":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> tbmd (value)");
						break;
					}
					foreach (var item in TerrainAll) {
						item.GetComponent<Terrain>().basemapDistance = int.Parse(args[0]);
					}
					break;
				// Repopulates entities for the new level number but leaves the terrain as it is.
				case "level":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> level (levelnum)");
						break;
					}
					WorldLevel = int.Parse(args[0]);
					PrepareLevel();
					break;
				// Numeric text is used as the seed directly and any other text is hashed with
				// GetHashCode; the generator is reset before the seed is set, then tregen rebuilds
				// and repopulates.
				case "seed":
					if (args.Length != 1) {
						PrintConsole("<color=red>Usage:</color> seed (value)");
						break;
					}
					int seed;
					if (!int.TryParse(args[0], out seed)) {
						seed = args[0].GetHashCode();
					}
					terrainGenerator.Reset();
					terrainGenerator.Seed = seed;
					RunConsoleCommand("tregen");
					break;
				// An optional level number runs first and already prepares that level once; the
				// generator is then reset with no seed set here, and tregen prepares the level
				// again.
				case "trand":
					if (args.Length == 1) {
						RunConsoleCommand("level " + args[0]);
					}
					terrainGenerator.Reset();
					RunConsoleCommand("tregen");
					break;
				// Regenerates the terrain data, takes the generator's latitude, pushes the result
				// into every terrain object, repopulates entities and reports the seed.
				case "tregen":
					terrainGenerator.Generate();
					Latitude = terrainGenerator.Latitude;
					foreach (var item in TerrainAll) {
						terrainGenerator.ApplyTerrainObject(item);
					}
					PrepareLevel();
					Debug.Log("Seed " + terrainGenerator.Seed.ToString());
					ShowGoodMessage("Seed " + terrainGenerator.Seed.ToString());
					break;
				case "lat":
					if (args.Length == 1) {
						Latitude = float.Parse(args[0], CultureInfo.InvariantCulture);
					}
					PrintConsole("lat=<color=green>" + Latitude + "</color>");
					break;
				// Returning to the console's prior mode means the next Update consumes the flag
				// with that mode active.
				case "sshot":
					TakeScreenshot = true;
					if (activeMode is ConsoleMode) {
						ActiveMode = ((ConsoleMode)activeMode).PriorMode;
					}
					break;
				// Sets position, facing and time of day together before flagging the capture, so
				// the shot can be repeated exactly.
				case "sshotat":
					if (args.Length != 7) {
						PrintConsole("<color=red>Usage:</color> sshotat (x) (y) (z) (fwx) (fwy) (fwz) (time)");
						break;
					}
					PrimaryCamera.transform.position = new Vector3(
						float.Parse(args[0], CultureInfo.InvariantCulture),
						float.Parse(args[1], CultureInfo.InvariantCulture),
						float.Parse(args[2], CultureInfo.InvariantCulture)
					);
					PrimaryCamera.transform.forward = new Vector3(
						float.Parse(args[3], CultureInfo.InvariantCulture),
						float.Parse(args[4], CultureInfo.InvariantCulture),
						float.Parse(args[5], CultureInfo.InvariantCulture)
					);
					TimeOfDay = float.Parse(args[6], CultureInfo.InvariantCulture);
					TakeScreenshot = true;
					if (activeMode is ConsoleMode) {
						ActiveMode = ((ConsoleMode)activeMode).PriorMode;
					}
					break;
				default:
					PrintConsole("<color=red>Unknown command '{0}'</color>", command);
					break;
			}
		} catch (Exception e) {
			PrintConsole("<color=red>ERROR:</color> {0}", e.Message);
		}
	}

	/// <summary>
	/// Formats and appends one line, then trims twice. Over 1024 characters, it keeps the last 1024
	/// and drops the partial first line. It then keeps only the text after the 26th newline from
	/// the end, at most 26 lines. The message itself is a format string, so text with braces must
	/// be passed in args.
	/// </summary>
	public void PrintConsole(string message, params object[] args) {
		string nextLine = "\n" + string.Format(message, args);
		string newLines = ConsoleOutput.text + nextLine;
		if (newLines.Length > 1024) {
			newLines = newLines.Substring(newLines.Length - 1024);
			newLines = newLines.Substring(newLines.IndexOf('\n') + 1);
		}
		int lineCount = 0;
		for (int i = newLines.Length - 1; i > -1; i--) {
			if (newLines[i] == '\n') {
				lineCount++;
				if (lineCount > 25) {
					newLines = newLines.Substring(i + 1);
					break;
				}
			}
		}
		ConsoleOutput.text = newLines;
	}

	/// <summary>
	/// Each panel is filled only when it is assigned.
	/// </summary>
	private void UpdateDebugText() {
		if (DebugTextLeft != null) {
			DebugTextLeft.text = string.Format(
				"FPS {19}\n" +
				"CAM {0}\n" +
				"CAM FWD {1}\n" +
				"CAM UP {2}\n" +
				"CAM RIGHT {3}\n" +
				"MODE {4}\n" +
				"VELOCITY {5:n2} in:{6:n2} (inv:{20})\n" +
				"VELTRG trU:{17:n3} trD:{18:n3}\n" +
				"PITCH {7:n2} in:{8:n2}\n" +
				"YAW {9:n2} in:{10:n2}\n" +
				"ROLL {11:n2} in:{12:n2}\n" +
				"VERT {13:n2} in:{14:n2}\n" +
				"LATERAL {15:n2} in:{16:n2}",
				PrimaryCamera.transform.position,
				PrimaryCamera.transform.forward,
				PrimaryCamera.transform.up,
				PrimaryCamera.transform.right,
				activeMode.GetType().Name,
				ShipVelocity, InputVelocity,
				ShipActivePitch, InputPitch,
				ShipActiveYaw, InputYaw,
				ShipActiveRoll, InputRoll,
				ShipActiveVerticalThrust, InputVerticalThrust,
				ShipActiveLateralThrust, InputLateralThrust,
				Input.GetAxis("Throttle Up (Trigger)"),
				Input.GetAxis("Throttle Down (Trigger)"),
				fpsCurrent,
				InputVelocityEnabled ? "1" : "0"
			);
		}
		if (DebugTextRight != null) {
			float dayProgress = TimeOfDay / DayLength;
			// Same 9-hour clock as the cockpit: a day fraction of 0.25 gives 2.25 hours, shown as
			// 02:15.
			int debugH = (int)(dayProgress * 9f);
			int debugM = (int)(dayProgress * 9f * 60f) % 60;
			DebugTextRight.text = string.Format(
				"ENERGY {0:n2}\n" +
				"WEAP.COOLDOWN {1:n2}\n" +
				"SYSTEMS {2}\n" +
				"AIRLOCK {3}\n" +
				"DESTROYED {4}\n" +
				"HEAT {5:n2}\n" +
				"JITTER {6:n2}\n" +
				"TIME {7:n0}/{8:n0} ({9:d2}:{10:d2})\n" +
				"LAT {11:n2}'",
				ShipEnergy,
				ShipWeaponCooldown,
				ShipSystemsOn ? "ON" : "OFF",
				ShipAirlockOpen ? "OPEN" : "CLOSED",
				ShipDestroyed ? "YES" : "NO",
				ShipWeaponHeat,
				ShipJitter,
				TimeOfDay, DayLength, debugH, debugM,
				Latitude
			);
		}
	}

	/// <summary>
	/// One world unit is 250 m, so the 200-unit world spans 50 km, and ToWorldUnits(2000) is 8
	/// units.
	/// </summary>
	public float ToMetres(float worldUnits) {
		return worldUnits * 250;
	}
	public float ToWorldUnits(float metres) {
		return metres / 250;
	}
	public Vector3 PlayerPosition => PrimaryCamera.transform.position;

	/// <summary>
	/// 3D distance to the copy of the player that RelativePlayerPosition picks across the world's
	/// wrapping edges.
	/// </summary>
	public float RelativePlayerDistance(Vector3 relativeTo) {
		return Vector3.Distance(relativeTo, RelativePlayerPosition(relativeTo));
	}

	/// <summary>
	/// Tests relativeTo and its eight copies shifted by the Common world offsets, and picks the one
	/// nearest the player in 2D. It then returns the player position shifted by the offset paired
	/// with that copy in the switch: NW with SE, N with S, W with E, and so on.
	/// </summary>
	public Vector3 RelativePlayerPosition(Vector3 relativeTo) {
		Vector3[] possibilities = new Vector3[] {
			relativeTo,
			relativeTo + Common.WorldOffsetNW, relativeTo + Common.WorldOffsetN, relativeTo + Common.WorldOffsetNE,
			relativeTo + Common.WorldOffsetW, relativeTo + Common.WorldOffsetE,
			relativeTo + Common.WorldOffsetSW, relativeTo + Common.WorldOffsetS, relativeTo + Common.WorldOffsetSE
		};
		int eqIndex = -1;
		float distMatch = float.MaxValue;
		for (int i = 0; i < possibilities.Length; i++) {
			float dist = Common.Distance2D(possibilities[i], PlayerPosition);
			if (dist < distMatch) {
				distMatch = dist;
				eqIndex = i;
			}
		}
		// The index says which shifted copy of relativeTo won; case 0 means no shift was needed.
		switch(eqIndex) {
			case 0: return PlayerPosition;
			case 1: return PlayerPosition + Common.WorldOffsetSE;
			case 2: return PlayerPosition + Common.WorldOffsetS;
			case 3: return PlayerPosition + Common.WorldOffsetSW;
			case 4: return PlayerPosition + Common.WorldOffsetE;
			case 5: return PlayerPosition + Common.WorldOffsetW;
			case 6: return PlayerPosition + Common.WorldOffsetNE;
			case 7: return PlayerPosition + Common.WorldOffsetN;
			case 8: return PlayerPosition + Common.WorldOffsetNW;
			default: return Vector3.zero;
		}
	}

	/// <summary>
	/// Switches every half second of fixed time: true in [0, 0.5), false in [0.5, 1), and so on.
	/// </summary>
	public bool Blink => ((int)(Time.fixedTime * 2)) % 2 == 0;

	public bool IsBlink(float frequency) {
		return IsBlink(frequency, 0.5f);
	}
	public bool IsBlink(float frequency, float duty) {
		return IsBlink(0, frequency, duty);
	}
	/// <summary>
	/// frequency is cycles per second and duty the share of each cycle that reads true: IsBlink(4)
	/// has a 0.25 s period and is true for the first 0.125 s of each; offset shifts the phase.
	/// </summary>
	public bool IsBlink(float offset, float frequency, float duty) {
		float f = 1 / frequency;
		return (Time.fixedTime + offset) % f < (f * duty);
	}

	/// <summary>
	/// Refreshes the cockpit readouts from the current state. The status lights read
	/// NearestSaucerRange and NearestPopulatedShipRange before this method recomputes them further
	/// down, so those lights lag one frame behind.
	/// </summary>
	private void ProcessCockpitMeters() {
		// Recompute height to ground
		GroundHeight = TerrainMain.SampleHeight(PrimaryCamera.transform.position) + ShipMinimumAltitude;
		CameraHeight = PrimaryCamera.transform.position.y;

		// Both altitude bars use a full scale of 30 units; above 30 the height bar blinks. Outside
		// atmosphere modes it is pinned just past full and always blinks.
		if (IsInAtmosphere()) {
			// Compute altitude gauge
			SetVerticalMeter(CockpitMeterAltitudeGround, GroundHeight, 30f);
			SetVerticalMeter(CockpitMeterAltitudeHeight, CameraHeight, 30f);
			CockpitMeterAltitudeGround.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeGroundColor;
			CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightNormalColor;
			if (PrimaryCamera.transform.position.y > 30f) {
				if (Blink) {
					CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightExceededBlinkOnColor;
				} else {
					CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightExceededBlinkOffColor;
				}
			} else {
				CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightNormalColor;
			}
		} else {
			// Level is too high to reach the ground
			SetVerticalMeter(CockpitMeterAltitudeGround, 0, 30f);
			// 31 over a maximum of 30 gives a bar of about 165.3 against the normal 160, slightly
			// overfilling it.
			SetVerticalMeter(CockpitMeterAltitudeHeight, 31, 30f);
			CockpitMeterAltitudeGround.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeGroundColor;
			CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightNormalColor;
			if (Blink) {
				CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightExceededBlinkOnColor;
			} else {
				CockpitMeterAltitudeHeight.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterAltitudeHeightExceededBlinkOffColor;
			}
		}

		// Compute shields gauge
		SetVerticalMeter(CockpitMeterShields, ShipEnergy, ShipMaxEnergy);
		// With 5000 maximum, 2500 energy fills half the bar; below 2500 it turns to the warning
		// color, and below 1250 it blinks between the two bad colors.
		if (ShipEnergy < ShipMaxEnergy * 0.25f) {
			if (Blink) {
				CockpitMeterShields.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterShieldsBadBlinkOnColor;
			} else {
				CockpitMeterShields.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterShieldsBadBlinkOffColor;
			}
		} else if (ShipEnergy < ShipMaxEnergy * 0.5f) {
			CockpitMeterShields.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterShieldsWarningColor;
		} else {
			CockpitMeterShields.GetComponent<UnityEngine.UI.Image>().color = CockpitMeterShieldsGoodColor;
		}

		// Play energy alarm
		if (IsInAtmosphere() && activeMode.AllowSoundLoops && ShipEnergy < ShipMaxEnergy * 0.25f && !ShipDestroyed) {
			// The alarm is only restarted when it has stopped, so it loops without restarting
			// every frame.
			if (!AudioEnergyAlarm.isPlaying) {
				Common.PlaySound(AudioEnergyAlarm);
			}
		} else {
			AudioEnergyAlarm.Stop();
		}

		// Update compass
		float rotAngle = PrimaryCamera.transform.rotation.eulerAngles.y;
		// The compass strip scrolls with heading: offset = yaw / 360 − 0.5 and a scale of 0.5
		// shows half the strip, e.g. yaw 90 gives an offset of −0.25.
		CockpitCompass.GetComponent<Image>().material.mainTextureOffset = new Vector2(rotAngle / 360 - 0.5f, 0);
		CockpitCompass.GetComponent<Image>().material.mainTextureScale = new Vector2(0.5f, 1);

		// Dot k lights when speed reaches k + 1 tenths of ShipMaxSpeed; at speed 3.5 of 10, the
		// first three are lit.
		HudDot(CockpitMeterThrust[0], ShipVelocity >= ((ShipMaxSpeed / 10) * 1) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[1], ShipVelocity >= ((ShipMaxSpeed / 10) * 2) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[2], ShipVelocity >= ((ShipMaxSpeed / 10) * 3) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[3], ShipVelocity >= ((ShipMaxSpeed / 10) * 4) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[4], ShipVelocity >= ((ShipMaxSpeed / 10) * 5) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[5], ShipVelocity >= ((ShipMaxSpeed / 10) * 6) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[6], ShipVelocity >= ((ShipMaxSpeed / 10) * 7) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[7], ShipVelocity >= ((ShipMaxSpeed / 10) * 8) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[8], ShipVelocity >= ((ShipMaxSpeed / 10) * 9) ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterThrust[9], ShipVelocity >= ((ShipMaxSpeed / 10) * 10) ? MaterialHudDotOnYellow : MaterialHudDotOff);

		// Height above the minimum clearance; the dots light from 1.0 down in 0.1 steps, so at
		// 0.45 the first six are on.
		RelativeCameraHeight = CameraHeight - GroundHeight;
		HudDot(CockpitMeterDangerousAltitude[0], RelativeCameraHeight <= 1.0f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[1], RelativeCameraHeight <= 0.9f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[2], RelativeCameraHeight <= 0.8f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[3], RelativeCameraHeight <= 0.7f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[4], RelativeCameraHeight <= 0.6f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[5], RelativeCameraHeight <= 0.5f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[6], RelativeCameraHeight <= 0.4f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[7], RelativeCameraHeight <= 0.3f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[8], RelativeCameraHeight <= 0.2f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		HudDot(CockpitMeterDangerousAltitude[9], RelativeCameraHeight <= 0.1f ? MaterialHudDotOnYellow : MaterialHudDotOff);
		
		// Turret lock status
		if (TurretLockStage > 0) {
			// With a lock, the first TurretLockStage dots light. Without one, the dots are redrawn
			// at random every 0.25 s, using the timer that ProcessCooldowns counts down.
			for (int i = 0; i < CockpitLockDots.Length; i++) {
				HudDot(CockpitLockDots[i], TurretLockStage > i ? MaterialHudDotOnYellow : MaterialHudDotOff);
			}
		} else if (ShipLockDotsRandomCooldown <= 0) {
			for (int i = 0; i < CockpitLockDots.Length; i++) {
				switch(UnityEngine.Random.Range(0, 2)) {
					case 0:
						HudDot(CockpitLockDots[i], MaterialHudDotOff);
						break;
					case 1:
						HudDot(CockpitLockDots[i], MaterialHudDotOnYellow);
						break;
				}
			}
			ShipLockDotsRandomCooldown = 0.25f;
		}

		// Wing clearance meter
		float scanDistanceMax = 15f;
		// Steps out in 0.1-unit stages up to 15 units along the camera's left and right. The first
		// sample below the terrain sets clearance to |d| / 15, e.g. a hit at 3 units gives 0.2; no
		// hit leaves 1.
		float scanDistanceStep = 0.1f;
		float scanInnerMax = 8f;
		float scanOuterMax = 70f;
		float wingClearanceLeft = 1f;
		float wingClearanceRight = 1f;
		for (float d = 0f; d > -scanDistanceMax; d -= scanDistanceStep) {
			Vector3 scanPosLeft = PrimaryCamera.transform.position + PrimaryCamera.transform.right * d;
			if (scanPosLeft.y < TerrainMain.SampleHeight(scanPosLeft)) {
				wingClearanceLeft = Mathf.Abs(d) / scanDistanceMax;
				break;
			}
		}
		for (float d = 0f; d < scanDistanceMax; d += scanDistanceStep) {
			Vector3 scanPosRight = PrimaryCamera.transform.position + PrimaryCamera.transform.right * d;
			if (scanPosRight.y < TerrainMain.SampleHeight(scanPosRight)) {
				wingClearanceRight = Mathf.Abs(d) / scanDistanceMax;
				break;
			}
		}
		// The left meter uses a negative max so it grows leftward from −8: a clearance of 0.2
		// gives width 14 centred at −15, and the right meter mirrors it at +15.
		SetHorizontalMeter(CockpitMeterWingClearanceLeft, -wingClearanceLeft, -1, -scanInnerMax, scanOuterMax);
		SetHorizontalMeter(CockpitMeterWingClearanceRight, wingClearanceRight, 1, scanInnerMax, scanOuterMax);

		// Check lights
		UpdateGoodLight(CockpitLightSystem, ShipSystemsOn);
		UpdateGoodLight(CockpitLightLanded, activeMode.GetType() == typeof(LandedMode));
		UpdateGoodLight(CockpitLightAirlock, ShipAirlockOpen);
		// The turret light blinks at 4 Hz only at lock stage 6, the saucer light within 100 units,
		// and the pilot light at 2 Hz within 8 units (2 km).
		UpdateBadLight(CockpitLightTurret, IsInAtmosphere() && TurretLockStage == 6 ? IsBlink(4) : false);
		UpdateBadLight(CockpitLightSaucer, IsInAtmosphere() && NearestSaucerRange < 100 ? IsBlink(4) : false);
		UpdateGoodLight(CockpitLightPilot, IsInAtmosphere() && NearestPopulatedShipRange <= ToWorldUnits(2 * 1000) ? IsBlink(2) : false);
		UpdateGoodLight(CockpitLightWeapon, ShipWeaponCooldown > 0);

		// Update stats
		CockpitTextLevel.text = string.Format("<mspace=1.85em>{0:d2}</mspace>", WorldLevel);
		CockpitTextLevelRPanel.text = CockpitTextLevel.text;
		float dayProgress = TimeOfDay / DayLength;
		// The day is shown as a 9-hour clock: TimeOfDay 270 of 540 gives 4.5 hours, shown as
		// 04:30.
		int h = (int)(dayProgress * 9f);
		int m = (int)(dayProgress * 9f * 60f) % 60;
		CockpitTextTime.text = string.Format("<mspace=1.85em>{0:d2}</mspace>:<mspace=1.85em>{1:d2}</mspace>", h, m);
		CockpitTextTimeRPanel.text = CockpitTextTime.text;
		
		// Ranges reset to float.MaxValue, which later checks treat as nothing found. Only intact
		// crashed ships whose Populated differs from the enum's default count, and only within
		// ToWorldUnits(8999) ≈ 36 units of wrap-aware 2D distance.
		NearestPopulatedShipRange = float.MaxValue;
		NearestSaucerRange = float.MaxValue;
		NearestSaucer = null;
		NearestPopulatedShip = null;
		int shipsLeft = 0;
		foreach (var item in Entities) {
			if (item.Behaviour is EntityCrashedShipScript) {
				if (!item.IsDestroyed()) {
					shipsLeft++;
					float distance = item.RelativePlayerDistance2D;
					((EntityCrashedShipScript)item.Behaviour).NearestPopulatedShipToPlayer = false;
					if (((EntityCrashedShipScript)item.Behaviour).Populated != default(EntityCrashedShipScript.PopulationLevel)) {
						if (distance <= ToWorldUnits(8999) && distance < NearestPopulatedShipRange) {
							NearestPopulatedShipRange = distance;
							NearestPopulatedShip = ((EntityCrashedShipScript)item.Behaviour);
						}
					}
				}
			} else if (item.Behaviour is EntitySaucerScript) {
				if (!item.IsDestroyed()) {
					// NearestSaucer keeps the first intact saucer in list order, while
					// NearestSaucerRange is the smallest distance over all of them; they agree
					// when a single saucer exists.
					if (NearestSaucer == null) {
						NearestSaucer = ((EntitySaucerScript)item.Behaviour);
					}
					float distance = ((EntitySaucerScript)item.Behaviour).DistanceToPlayer;
					if (distance < NearestSaucerRange) {
						NearestSaucerRange = distance;
					}
				}
			}
		}

		// Only play the pilot detection alarm if the ship is the nearest populated ship to the player
		if (NearestPopulatedShip != null) {
			// Only this ship gets the flag, after every ship's flag was cleared in the loop above.
			NearestPopulatedShip.NearestPopulatedShipToPlayer = true;
		}

		// Update pilot range text and color
		int nearestPopulatedShipRangeKm = (Mathf.CeilToInt(ToMetres(NearestPopulatedShipRange) / 1000f));
		if (!IsInAtmosphere() || NearestPopulatedShipRange == float.MaxValue) {
			CockpitTextPilotRange.text = "<mspace=1.85em>-</mspace> --";
			CockpitTextPilotRange.color = CockpitTextColorDisabled;
		} else {
			CockpitTextPilotRange.text = string.Format("<mspace=1.85em>{0:d1}</mspace> km", nearestPopulatedShipRangeKm);
			if (nearestPopulatedShipRangeKm > 5) {
				CockpitTextPilotRange.color = CockpitTextColorBad;
			} else if (nearestPopulatedShipRangeKm > 2) {
				CockpitTextPilotRange.color = CockpitTextColorMedium;
			} else {
				CockpitTextPilotRange.color = IsBlink(4) ? CockpitTextColorFlash : CockpitTextColorGood;
			}
		}

		// Play pilot range sounds
		// If other mode than manual mode, stop/cancel all of the sounds. Otherwise play them
		if ((NearestPopulatedShipRange == float.MaxValue) || activeMode.GetType() != typeof(ManualMode) || ShipDestroyed) {
			AudioPilotRangeLong.Stop();
			AudioPilotRangeShort.Stop();
		} else if (NearestPopulatedShipRange <= ToWorldUnits(2 * 1000)) {
			if (!AudioPilotRangeShort.isPlaying) {
				AudioPilotRangeLong.Stop();
				Common.PlaySound(AudioPilotRangeShort);
			}
		} else if (NearestPopulatedShipRange <= ToWorldUnits(5 * 1000)) {
			if (!AudioPilotRangeLong.isPlaying) {
				Common.PlaySound(AudioPilotRangeLong);
				AudioPilotRangeShort.Stop();
			}
		} else {
			AudioPilotRangeLong.Stop();
			AudioPilotRangeShort.Stop();
		}

		if (NearestSaucer == null || !IsInAtmosphere()) {
			AudioSaucer.Stop();
		} else {
			float distFade;
			// A positive distance fades from 0 at the saucer's start distance to 2 at contact, so
			// halfway gives 1; a negative distance falls from 1 to 0 at −10.
			if (NearestSaucer.DistanceToPlayer > 0) {
				distFade = 1f - (NearestSaucer.DistanceToPlayer / NearestSaucer.StartDistance);
				distFade *= 2;
			} else {
				distFade = 1 - (Mathf.Abs(NearestSaucer.DistanceToPlayer) / 10f);
			}
			AudioSaucer.volume = distFade;
			if (!AudioSaucer.isPlaying) {
				Common.PlaySound(AudioSaucer, distFade);
			}
		}

		// Enemies destroyed/pilots rescued
		CockpitTextEnemiesDestroyed.text = string.Format("<mspace=1.85em>{0}</mspace>", StatEnemiesDestroyed);
		// With 3 needed, integer 3 / 2 is 1, so 2 rescued shows medium, 1 bad and 0 disabled,
		// while 3 or more blinks.
		CockpitTextPilotsRescued.text = string.Format("<mspace=1.85em>{0}/{1}</mspace>", StatPilotsRescued, WorldPilotsNeededCount);
		if (StatPilotsRescued >= WorldPilotsNeededCount) {
			CockpitTextPilotsRescued.color = IsBlink(2) ? CockpitTextColorFlash : CockpitTextColorGood;
		} else if (StatPilotsRescued > (WorldPilotsNeededCount / 2)) {
			CockpitTextPilotsRescued.color = CockpitTextColorMedium;
		} else if (StatPilotsRescued > 0) {
			CockpitTextPilotsRescued.color = CockpitTextColorBad;
		} else {
			CockpitTextPilotsRescued.color = CockpitTextColorDisabled;
		}

		// Score
		CockpitTextScore.text = string.Format("<mspace=1.85em>{0}</mspace>", StatScore);
	}

	/// <summary>
	/// Status lights only change color; a true status gives the on color of the good or bad pair.
	/// </summary>
	private void UpdateGoodLight(GameObject light, bool status) {
		var img = light.GetComponent<UnityEngine.UI.Image>();
		img.color = status ? CockpitLightGoodOn : CockpitLightGoodOff;
	}
	private void UpdateBadLight(GameObject light, bool status) {
		var img = light.GetComponent<UnityEngine.UI.Image>();
		img.color = status ? CockpitLightBadOn : CockpitLightBadOff;
	}

	/// <summary>
	/// Dots switch state by swapping the image material between the off and lit materials.
	/// </summary>
	private void HudDot(GameObject dot, Material mat) {
		dot.GetComponent<UnityEngine.UI.Image>().material = mat;
	}

	/// <summary>
	/// Defaults place the bar's base at −80 with a full length of 160.
	/// </summary>
	public void SetVerticalMeter(GameObject meter, float value, float max) {
		SetVerticalMeter(meter, value, max, -80, 160);
	}
	/// <summary>
	/// Length is value / max × maxSize, centred at basePosition + length / 2 so the bar grows from
	/// the base; a negative max flips the direction. Example: energy 2500 of 5000 gives length 80,
	/// centre −40, spanning −80 to 0.
	/// </summary>
	public void SetVerticalMeter(GameObject meter, float value, float max, float basePosition, float maxSize) {
		// Compute gauge
		var meterRect = meter.GetComponent<RectTransform>();
		float size = ((value / max) * maxSize);
		if (max < 0) {
			size = -size;
		}
		meterRect.localPosition = new Vector3(meterRect.localPosition.x, basePosition + (size / 2), meterRect.localPosition.z);
		meterRect.sizeDelta = new Vector2(meterRect.sizeDelta.x, Mathf.Abs(size));
	}
	public void SetHorizontalMeter(GameObject meter, float value, float max) {
		SetHorizontalMeter(meter, value, max, -80, 160);
	}
	/// <summary>
	/// Same rule along x; the wing clearance meters pass a negative max on the left so that bar
	/// extends leftward.
	/// </summary>
	public void SetHorizontalMeter(GameObject meter, float value, float max, float basePosition, float maxSize) {
		// Compute gauge
		var meterRect = meter.GetComponent<RectTransform>();
		float size = ((value / max) * maxSize);
		if (max < 0) {
			size = -size;
		}
		meterRect.localPosition = new Vector3(basePosition + (size / 2), meterRect.localPosition.y, meterRect.localPosition.z);
		meterRect.sizeDelta = new Vector2(Mathf.Abs(size), meterRect.sizeDelta.y);
	}

	/// <summary>
	/// Zeroes both the inputs and the eased values, so no leftover motion carries into the next
	/// mode.
	/// </summary>
	public void ClearShipMovement() {
		InputPitch = 0;
		InputRoll = 0;
		InputYaw = 0;
		InputLateralThrust = 0;
		InputVerticalThrust = 0;
		InputVelocity = 0;
		ShipActivePitch = 0;
		ShipActiveRoll = 0;
		ShipActiveYaw = 0;
		ShipActiveLateralThrust = 0;
		ShipActiveVerticalThrust = 0;
		ShipVelocity = 0;
	}

	/// <summary>
	/// Resets crash state, systems, jitter and rescue counts, and puts the saucer timer back to 80
	/// before destroying all entities; energy, score and level are kept.
	/// </summary>
	public void ClearLevel() {
		Debug.Log("Clearing level");
		ShipCrashed = false;
		ShipDestroyed = false;
		ShipSystemsOn = true;
		ShipJitter = 0;
		StatEnemiesDestroyed = 0;
		StatPilotsRescued = 0;
		SaucerSpawnCooldown = 80f;
		ClearEntities();
	}
	/// <summary>
	/// Sets the clock back to the level start time, without touching the level state.
	/// </summary>
	public void ResetTime() {
		TimeOfDay = TimeOfDayAtLevelStart;
	}

	/// <summary>
	/// Accepts a site higher than 15, more than 10 units from the nearest turret, and whose centre
	/// stands over 1 unit above the mean of its eight neighbours. When asked, it must also be more
	/// than 90 units from the player across the wrap. y gets the sampled height even when the site
	/// is rejected.
	/// </summary>
	private bool CheckNewTurretPos(bool spawnDistantFromPlayer, Vector3 pos, ref float y, float nearestTurretDistance) {
		return (y = TerrainMain.SampleHeight(pos)) > 15f && // NOT too lowland to have any
				nearestTurretDistance > 10f && // Not too close to another turret
				TerrainPeakness(pos.x, pos.z, 1f) > 1.0f && // Flat(ish) LZ, away from ridges and stuff
				(!spawnDistantFromPlayer || RelativePlayerDistance(pos) > 90); // Not too close to player
	}

	/// <summary>
	/// Places a turret on the ground at exactly x and z, with no site checks.
	/// </summary>
	public Vector3 PlaceTurret(float x, float z) {
		Vector3 targetPosition = new Vector3(x, TerrainMain.SampleHeight(new Vector3(x, 0, z)), z);
		CreateTurret(targetPosition);
		return targetPosition;
	}
	/// <summary>
	/// Candidates snap to a 16 × 16 grid: x = k / 16 × 200 − 100 gives −100, −87.5 … 87.5. The NaN
	/// start forces a first draw, since float.NaN.Equals(NaN) is true. Each rejected check uses one
	/// of 400 tries; when they run out, tries ends at −1 and Vector3.zero returns with no turret
	/// created.
	/// </summary>
	public Vector3 PlaceNewTurret(bool spawnDistantFromPlayer) {
		int tiles = 16;
		int tries = 400;
		// If we can't find it after a while, just give up
		
		// Count nearest turret for spacing comparison
		float nearestTurretDistance = 0f;

		// Try to place the turret in a non-mountainous area of the map
		float x = float.NaN,z = float.NaN,y = 0f;
		while (x.Equals(float.NaN) || !CheckNewTurretPos(spawnDistantFromPlayer, new Vector3(x, y, z), ref y, nearestTurretDistance) && tries-- > 0) {
			x = ((float)UnityEngine.Random.Range(0, tiles) / tiles) * 200f - 100f;
			z = ((float)UnityEngine.Random.Range(0, tiles) / tiles) * 200f - 100f;
			y = TerrainMain.SampleHeight(new Vector3(x, 0, z));
			// Spacing is the 3D distance to the nearest existing turret, or float.MaxValue when
			// there is none.
			nearestTurretDistance = float.MaxValue;
			foreach (var turret in Entities) {
				if (turret.Behaviour is EntityTurretScript) {
					float dist = Math.Abs(Vector3.Distance(turret.Position, new Vector3(x, y, z)));
					if (dist < nearestTurretDistance) {
						nearestTurretDistance = dist;
					}
				}
			}
		}
		Vector3 targetPosition = new Vector3(x, y, z);
		if (tries < 0) {
			Debug.Log(string.Format("Couldn't spawn turret far enough away from other turrets at {0}", targetPosition));
			return Vector3.zero;
		}
		
		CreateTurret(targetPosition);
		return targetPosition;
	}

	/// <summary>
	/// Accepts a site lower than 15 and more than 20 units (5 km) from other ships, with height
	/// differences under 1.5 at 2 units and under 3 at 4 units. When asked, it must also be more
	/// than 90 units from the player.
	/// </summary>
	private bool CheckNewCrashedShipPos(bool spawnDistantFromPlayer, Vector3 pos, ref float y, float nearestCrashedShipDistance) {
		return (y = TerrainMain.SampleHeight(pos)) < 15f && // NOT too highland to have any
				nearestCrashedShipDistance > ToWorldUnits(5 * 1000) && // Not too close to another crashed ship
				TerrainContrast(pos.x, pos.z, 2f) < 1.5 && // Avoid spawning in craters or other visually busy areas, layers 1 and 2
				TerrainContrast(pos.x, pos.z, 4f) < 3 && // Avoid spawning in visual busy areas, layers 1 to 4
				(!spawnDistantFromPlayer || RelativePlayerDistance(pos) > 90); // Not too close to player
	}

	public Vector3 PlaceCrashedShip(float x, float z) {
		Vector3 targetPosition = new Vector3(x, TerrainMain.SampleHeight(new Vector3(x, 0, z)), z);
		CreateCrashedShip(targetPosition);
		return targetPosition;
	}
	/// <summary>
	/// Uses up to 1000 continuous random draws; unlike turrets, running out only logs and still
	/// spawns the ship at the last candidate.
	/// </summary>
	public Vector3 PlaceNewCrashedShip(bool spawnDistantFromPlayer) {
		// Try to place the crashed ship in an optimal area of the map
		int tries = 1000;
		float nearestCrashedShipDistance = 0f;

		float x = float.NaN, z = float.NaN, y = 0f;
		while (x.Equals(float.NaN) || !CheckNewCrashedShipPos(spawnDistantFromPlayer, new Vector3(x, y, z), ref y, nearestCrashedShipDistance) && tries-- > 0) {
			x = UnityEngine.Random.Range(-100f, 100f);
			z = UnityEngine.Random.Range(-100f, 100f);
			nearestCrashedShipDistance = float.MaxValue;
			foreach (var crashedShip in Entities) {
				if (crashedShip.Behaviour is EntityCrashedShipScript) {
					float dist = Math.Abs(Vector3.Distance(crashedShip.Position, new Vector3(x, y, z)));
					if (dist < nearestCrashedShipDistance) {
						nearestCrashedShipDistance = dist;
					}
				}
			}
		}
		Vector3 targetPosition = new Vector3(x, y, z);
		if (tries < 0) {
			Debug.Log(string.Format("Couldn't spawn crashed ship in ideal conditions {0}", targetPosition));
		}
		CreateCrashedShip(targetPosition);
		return targetPosition;
	}
	
	/// <summary>
	/// Clears first, then sizes from the level tables: turrets = 64 × cell chance truncated, so a
	/// chance of 0.5 gives 32; pilots are fixed at 16. Turrets are placed before ships, without the
	/// player-distance check, and the first saucer waits twice the level's usual delay.
	/// </summary>
	public void PrepareLevel() {
		// Remove all turrets/crashed ships from the world
		ClearLevel();

		Debug.Log(string.Format("Preparing level {0}", WorldLevel));
		WorldTurretKeepCount = (int)(64 * Common.ByLevel(WorldLevel, Common.TerrainCellTurretChance));
		WorldPilotKeepCount = 16; // Always 16
		WorldPilotsNeededCount = Common.ByLevel(WorldLevel, Common.PilotsNeeded);

		Debug.Log("Spawning turrets");
		for (int i = 0; i < WorldTurretKeepCount; i++) {
			PlaceNewTurret(false);
		}
		
		Debug.Log("Spawning crashed ships");
		for (int i = 0; i < WorldPilotKeepCount; i++) {
			PlaceNewCrashedShip(false);
		}
		
		SaucerSpawnCooldown = Common.ByLevel(WorldLevel, Common.SaucerSpawnDelay) * 2f;
		Debug.Log("Prepared level");
	}

	/// <summary>
	/// Largest absolute height difference to the eight neighbours at the given range, e.g. a centre
	/// at 10 with neighbours between 9 and 12 gives 2.
	/// </summary>
	private float TerrainContrast(float x, float z, float range) {
		float centreHeight = TerrainMain.SampleHeight(new Vector3(x, 0, z));
		return Mathf.Max(new float[] {
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z - range))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x, 0, z - range))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z - range))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z + range))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x, 0, z + range))),
			Mathf.Abs(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z + range)))
		});
	}
	/// <summary>
	/// Mean signed difference to the eight neighbours: positive on rises, negative in hollows, e.g.
	/// a centre at 20 with every neighbour at 18.5 gives 1.5.
	/// </summary>
	private float TerrainPeakness(float x, float z, float range) {
		float centreHeight = TerrainMain.SampleHeight(new Vector3(x, 0, z));
		return (centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z - range)) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x, 0, z - range))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z - range))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x - range, 0, z + range))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x, 0, z + range))) +
			(centreHeight - TerrainMain.SampleHeight(new Vector3(x + range, 0, z + range)))) / 8f;
	}

	/// <summary>
	/// Destroys each entity and then empties the list at once, without waiting for ProcessEntities.
	/// </summary>
	public void ClearEntities() {
		Debug.Log("Clearing level entities");
		foreach (WorldEntity e in Entities) {
			e.Destroy();
		}
		Entities.Clear();
	}

	/// <summary>
	/// Matches the exact type or any subclass of T, and passes the behaviour already cast to T.
	/// </summary>
	public void AllEntities<T>(Action<WorldEntity, T> action) where T : WorldEntityBehaviour {
		foreach (var e in Entities) {
			var type = e.Behaviour.GetType();
			if (type == typeof(T) || type.IsSubclassOf(typeof(T))) {
				action(e, (T)e.Behaviour);
			}
		}
	}

	/// <summary>
	/// While the shared timer is cool, every turret loses permission each frame and one random
	/// turret reporting ReadyToFireAtPlayer gets it, so this grants at most one at a time and none
	/// once the ship is destroyed. While the timer runs, permissions stay as they are.
	/// </summary>
	void PermitRandomTurretToFire() {
		if (IsCool(TurretFireSharedCooldown)) {
			List<EntityTurretScript> eligible = new List<EntityTurretScript>();
			for (int i = Entities.Count - 1; i > -1; i--) {
				if (Entities[i].Behaviour is EntityTurretScript) {
					EntityTurretScript turret = (EntityTurretScript)Entities[i].Behaviour;
					turret.PermittedToFire = false;
					if (turret.ReadyToFireAtPlayer) {
						eligible.Add(turret);
					}
				}
			}
			if (eligible.Count > 0 && !ShipDestroyed) {
				eligible[UnityEngine.Random.Range(0, eligible.Count)].PermittedToFire = true;
			}
		}
	}

	/// <summary>
	/// Runs backwards so RemoveAt does not skip the next entry; each entity gets PostUpdate and a
	/// position update before the destroyed check. Entities added during the loop land past the
	/// current index and are not visited until the next frame.
	/// </summary>
	void ProcessEntities() {
		if (!activeMode.AllowProcessEntities) {
			return;
		}
		PermitRandomTurretToFire();
		for (int i = Entities.Count - 1; i > -1; i--) {
			Entities[i].Behaviour.PostUpdate();
			Entities[i].UpdatePositions();
			if (Entities[i].IsDestroyed()) {
				Entities.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Fires only when the 0.85 s reload has run out and heat is below 5; the bolt starts 0.2 units
	/// below the camera, along its rotation, at 40 plus the current ship speed.
	/// </summary>
	public void ShipFireWeapon() {
		if (ShipWeaponCooldown <= 0 && ShipWeaponHeat < 5) {
			Vector3 pos = PrimaryCamera.transform.position + PrimaryCamera.transform.up * -0.2f;
			CreateAMBBolt(pos, PrimaryCamera.transform.rotation, 60f);
			ShipWeaponCooldown = 0.85f;
			Common.PlaySound(AudioShipWeapon);
		}
	}

	/// <summary>
	/// Damage falls off linearly, e.g. 100 damage with range 10 at distance 4 deals 60. It iterates
	/// a copy of the list, skips the source and destroyed entities, and only reaches those with an
	/// EntityDamageable component.
	/// </summary>
	public void SplashDamage(WorldEntity source, Vector3 position, float damage, float range) {
		foreach (var item in Entities.ToArray()) {
			if (item != source) {
				if (!item.IsDestroyed()) {
					EntityDamageable damageable = item.ObjectC.GetComponent<EntityDamageable>();
					if (damageable != null) {
						float distance = Vector3.Distance(position, damageable.Entity.ObjectC.transform.position);
						if (distance < range) {
							float specificDamage = damage * (1f - (distance / range));
							damageable.Damage(source, specificDamage);
						}
					}
				}
			}
		}
	}

	public WorldEntity CreateLaserBolt(Vector3 pos, Quaternion rot, float speed) {
		// Each Create method builds a WorldEntity from a prefab, with radar and viewscreen prefabs
		// only for turrets, saucers and crashed ships. It adds the entity to Entities, then gives
		// the behaviour script its entity and world references; laser bolts move at 60 plus ship
		// speed.
		var bolt = new WorldEntity(this, PrefabLaserBolt, null, null, pos, rot);
		Entities.Add(bolt);
		bolt.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().Entity = bolt;
		bolt.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().World = this;
		bolt.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().Speed = 60f + ShipVelocity;
		return bolt;
	}

	public WorldEntity CreateAMBBolt(Vector3 pos, Quaternion rot, float speed) {
		var bolt = new WorldEntity(this, PrefabAMBBolt, null, null, pos, rot);
		Entities.Add(bolt);
		bolt.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().Entity = bolt;
		bolt.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().World = this;
		bolt.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().Speed = 40f + ShipVelocity;
		return bolt;
	}

	public WorldEntity CreateLaserStrike(Vector3 pos, Quaternion rot) {
		var strike = new WorldEntity(this, PrefabLaserStrike, null, null, pos, rot);
		Entities.Add(strike);
		strike.ObjectC.gameObject.GetComponent<EntityLaserStrikeScript>().Entity = strike;
		strike.ObjectC.gameObject.GetComponent<EntityLaserStrikeScript>().World = this;
		return strike;
	}

	public WorldEntity CreateExplosion(Vector3 pos) => CreateExplosion(pos, Quaternion.identity);

	/// <summary>
	/// The explosion sound starts partway in with distance: at 25 units it begins 0.5 s in, capped
	/// at 1 s from 50 units on.
	/// </summary>
	public WorldEntity CreateExplosion(Vector3 pos, Quaternion rot) {
		var explosion = new WorldEntity(this, PrefabExplosion, null, null, pos, rot);
		Entities.Add(explosion);
		explosion.ObjectC.gameObject.GetComponent<EntityExplosionScript>().Entity = explosion;
		explosion.ObjectC.gameObject.GetComponent<EntityExplosionScript>().World = this;
		explosion.Behaviour.All(t => {
			t.gameObject.GetComponent<EntityExplosionScript>().AudioExplosion.time = Mathf.Min(1f, explosion.RelativePlayerDistance3D / 50f);
			Common.PlaySound(t.gameObject.GetComponent<EntityExplosionScript>().AudioExplosion);
		});
		return explosion;
	}

	public WorldEntity CreateTurretSmoke(Vector3 pos, Quaternion rot) {
		var smoke = new WorldEntity(this, PrefabTurretSmoke, null, null, pos, rot);
		Entities.Add(smoke);
		smoke.ObjectC.gameObject.GetComponent<EntityTurretSmokeScript>().Entity = smoke;
		smoke.ObjectC.gameObject.GetComponent<EntityTurretSmokeScript>().World = this;
		return smoke;
	}

	/// <summary>
	/// The beam faces from origin toward target and starts with zero z scale, so it has no length
	/// when created.
	/// </summary>
	public WorldEntity CreateLaserBeam(Vector3 origin, Vector3 target) {
		Vector3 direction = Vector3.Normalize(target - origin);
		Quaternion rot = Quaternion.LookRotation(direction);
		var beam = new WorldEntity(this, PrefabLaserBeam, null, null, origin, rot);
		Entities.Add(beam);
		beam.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Entity = beam;
		beam.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().World = this;
		beam.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Origin = origin;
		beam.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Target = target;
		beam.ObjectC.localScale = new Vector3(1f, 1f, 0f);
		beam.Behaviour.All(t => {
			Common.PlaySound(t.gameObject.GetComponent<EntityLaserBeamScript>().AudioLaserBeam);
		});
		return beam;
	}

	/// <summary>
	/// Turrets get radar and viewscreen markers, and are placed on the ground by the placement
	/// methods.
	/// </summary>
	public WorldEntity CreateTurret(Vector3 position) {
		var turret = new WorldEntity(this, PrefabTurret, PrefabRadarMarkerTurret, PrefabViewscreenTurret, position, Quaternion.identity);
		Entities.Add(turret);
		turret.ObjectC.gameObject.GetComponent<EntityTurretScript>().Entity = turret;
		turret.ObjectC.gameObject.GetComponent<EntityTurretScript>().World = this;
		return turret;
	}

	/// <summary>
	/// Saucers also get radar and viewscreen markers; timed spawns place them at height 80.
	/// </summary>
	public WorldEntity CreateSaucer(Vector3 position) {
		var saucer = new WorldEntity(this, PrefabSaucer, PrefabRadarMarkerSaucer, PrefabViewscreenSaucer, position, Quaternion.identity);
		Entities.Add(saucer);
		saucer.ObjectC.gameObject.GetComponent<EntitySaucerScript>().Entity = saucer;
		saucer.ObjectC.gameObject.GetComponent<EntitySaucerScript>().World = this;
		return saucer;
	}

	/// <summary>
	/// Pilot markers have no radar or viewscreen counterpart.
	/// </summary>
	public WorldEntity CreatePilotMarker(Vector3 position) {
		var marker = new WorldEntity(this, PrefabPilotMarker, null, null, position, Quaternion.identity);
		Entities.Add(marker);
		marker.ObjectC.gameObject.GetComponent<EntityPilotMarkerScript>().Entity = marker;
		marker.ObjectC.gameObject.GetComponent<EntityPilotMarkerScript>().World = this;
		return marker;
	}

	/// <summary>
	/// Crashed ships carry the population that the nearest-pilot search in ProcessCockpitMeters
	/// reads.
	/// </summary>
	public WorldEntity CreateCrashedShip(Vector3 position) {
		var ship = new WorldEntity(this, PrefabPilotCrashedShip, PrefabRadarMarkerCrashedShip, PrefabViewscreenCrashedShip, position, Quaternion.identity);
		Entities.Add(ship);
		ship.ObjectC.gameObject.GetComponent<EntityCrashedShipScript>().Entity = ship;
		ship.ObjectC.gameObject.GetComponent<EntityCrashedShipScript>().World = this;
		return ship;
	}

}
