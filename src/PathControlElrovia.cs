using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathLibrary;

/// <summary>
/// Scene singleton. It tracks the live seekers, spawns them in auto mode, switches cameras and
/// draws the splash.
/// </summary>
public class PathControlElrovia : MonoBehaviour {
    public Texture2D splashBackground;
    public Texture2D licenseSplash;

    public PathSeekerElrovia seekerType;

    public enum ControlType { NavmeshArea, ColliderArea }

    public PathSeekerElrovia autoSeekerType;
    
    public float autoSpawnDelay = 2.0F;
    
    public int maxBots = 4;

    public GameObject waypointToFollow;

    public Camera navmeshCamera;
    
    public Camera waypointCamera;

    public bool autoMode;

    private static PathControlElrovia instance;
    //All of the destinations, as Vector3
    private ArrayList destinations;
    
    //All of the destinations per automated seeker
    private ArrayList autodestinations;
    
    //All of the seekers currently running
    private ArrayList seekers;
    
    //Used for splash
    private float splashAlpha = 1f;

    private bool autoSpawn = false;
    private int numBots = 0;

    public string toggleNetworkName;
    public string[] toggleNodeNames;
    private PathLibrary.NetworkNodeAsset[] toggleNodes;

    // The seeker whose view is currently shown.
    private PathSeekerElrovia currentSeekerView;

    public void Awake() {
        if (seekerType == null) { 
            Debug.LogError("No seeker type given");
            Destroy(this);
        }
        
        // Unity runs every scene object's Awake before any Start, so seekers registering in Start
        // find instance and seekers set.
        Init();
        instance = this;
    }
    
    // Singleton access
    public static PathControlElrovia Instance {
        get {
            if (instance == null) {
                // This only logs; callers still receive null.
                Debug.LogError("Attempt to access MonoBehaviour singleton before Start or without " +
                               "singleton being attached.");
            }
            return instance;
        }
    }
    
    // Sets up destinations in scene and the seekers.
    public void Init() {

        destinations = new ArrayList();

        // autodestinations is created only in auto mode, so GetRandomPosition needs autoMode set
        // before Awake.
        if (autoMode){
            autoSpawn = true;
            autodestinations = new ArrayList();
            SetAutoDestinations();
            SetWaypointDestination();
        }
        else{
            SetWaypointDestination();
        }
        // Set up, but don't spawn, the seekers.
        seekers = new ArrayList();
    }

    /// <summary>
    /// These points are local to this object and are turned into world space in GetRandomPosition.
    /// </summary>
    public void SetAutoDestinations(){
        autodestinations.Add(new Vector3(2.5f, 0.0f, -1.3f));
        autodestinations.Add(new Vector3(1F, 0, -5));
        autodestinations.Add(new Vector3(7, 0, -9));
        autodestinations.Add(new Vector3(10, 0, -0.5f));
        autodestinations.Add(new Vector3(8, 0, -2.1f));
        autodestinations.Add(new Vector3(5, 0, -6.1f));
        autodestinations.Add(new Vector3(1.5f, 0, -4.1f));
        autodestinations.Add(new Vector3(15f, 0, -6.5f));
        autodestinations.Add(new Vector3(11.8f, 0, -8.1f));
    }

    public void Start() {
        NetworkAsset toggleNetwork = PathLibrary.Control.Instance.GetNetwork(this.toggleNetworkName);
        this.toggleNodes = new NetworkNodeAsset[this.toggleNodeNames.Length];

        for (int i = 0; i < this.toggleNodeNames.Length; i++) {
            this.toggleNodes[i] = toggleNetwork.GetNode(this.toggleNodeNames[i]);
        }


        StartCoroutine(FadeSplash());
        if (autoMode) StartCoroutine(DoAutoSpawn());
    }
    
    //Register a seeker in the controller
    public void AddSeeker(PathSeekerElrovia seeker) {
        
        //Ignore collisions between seekers so that they don't crash into each
        //other
        foreach (PathSeekerElrovia existingSeeker in instance.seekers) {
            // Each new seeker ignores every existing one, so every pair is covered exactly once.
            Physics.IgnoreCollision(seeker.collider, existingSeeker.collider);  
        }
        
        seekers.Add(seeker);
    }
    
    //Remove a seeker from the controller
    public void RemoveSeeker(PathSeekerElrovia seeker) {
        
        seekers.Remove(seeker);

        //If the removed seeker was being viewed, turn off the seeker view
        if (seeker == currentSeekerView) {
            currentSeekerView = null;
            ToggleArea();
        }
    }

    public void Update()
      {

    }
    
    //Adds the waypoint's position to the destinations
    public void SetWaypointDestination() {
        destinations.Add(waypointToFollow.transform.position);
    }
    
    public Vector3 GetWaypointPosition () {
        return waypointToFollow.transform.position;
    }

    //Fades out the splash after a delay
    public IEnumerator FadeSplash() {
        // The splash stays opaque for 4 seconds and then fades out over about one second.
        yield return new WaitForSeconds(4.0f);
        
        while (splashAlpha > 0) {
            splashAlpha -= Time.deltaTime;
            // Yielding 0 resumes the loop on the next frame.
            yield return 0;
        }
    }

    //Gets a random position in the scene/spawn area
    public Vector3 GetRandomPosition() {

        // The integer Random.Range excludes its maximum, so every index is valid. The list must
        // not be empty.
        return transform.TransformPoint((Vector3)autodestinations[Random.Range(0, autodestinations.Count)]);
    }
    
    public void SpawnSeeker() {
        // Instantiating the component clones its whole GameObject.
        Object.Instantiate(autoSeekerType, GetRandomPosition(), Quaternion.identity);
    }

    //Auto spawns seekers in the scene
    IEnumerator DoAutoSpawn() {
        Debug.Log("DoAutoSpawn() Called");
        
        // Delay between starting bots at random points

        while (autoSpawn && numBots < maxBots) {
            SpawnSeeker();
            numBots++;
            yield return new WaitForSeconds(autoSpawnDelay);
        }
    } 



    // Toggles between this area's cameras.
    public void ToggleArea() {
        //Switch to the waypoint camera if the navmesh camera is on
        if (navmeshCamera.enabled) {
            waypointCamera.enabled = true;
            navmeshCamera.enabled = false;

        }
        //Otherwise switch back to the navmesh camera
        else {
            navmeshCamera.enabled = true;
            waypointCamera.enabled = false;

        }
    
        // Stop viewing the seeker. Disable the seeker's camera.
        if (currentSeekerView != null) {
            EnableSeekerView(currentSeekerView, false);
        }
    }



    // Enable the viewer's point of view from the seeker
    public void EnableSeekerView (PathSeekerElrovia seeker, bool enable) {
        // This lets callers pass a null currentSeekerView. The seeker must have a child Camera.
        if (seeker == null) return;
        
        Camera camera = seeker.GetComponentInChildren(typeof(Camera)) as Camera;
        camera.enabled = enable;
    }

    public void EnableSeekerView (PathSeekerElrovia seeker) {
        EnableSeekerView(seeker, true);
    }
    
    // From a higher perspective, to next seeker perspective.
    public void NextSeekerView() {

        PathSeekerElrovia nextSeeker;
        
        // Note that this assumes seekers have already been spawned and the seekers array, at least, isn't null.

        // If we don't have a seeker viewpoint yet, set the first seeker on the seeker list to be the next seeker.
        if (currentSeekerView == null) {
            // This needs at least one registered seeker.
            nextSeeker = (PathSeekerElrovia)seekers[0];
        }
        // Otherwise, take the next seeker, wrapping around to the first one.
        else {
            int index = seekers.IndexOf(currentSeekerView);
            // Wraps around, so with three seekers index 2 goes to 0.
            index = (index + 1 != seekers.Count)?index+1:0;
            nextSeeker = (PathSeekerElrovia)seekers[index];
        }
        
        EnableSeekerView(currentSeekerView, false);
        EnableSeekerView(nextSeeker);
        waypointCamera.enabled = false;
        navmeshCamera.enabled = false;
        
        currentSeekerView = nextSeeker;
    }
    
    public void OnGUI() {
        if (splashAlpha > 0) { 
            OnSplashGUI();
        }
    }
    
    public void OnSplashGUI() {  
            // GUI.color tints every texture drawn after it. It is reset below so other GUI is not
            // faded.
            GUI.color = new Color(1, 1, 1, splashAlpha);
            
            // Background image. This is an extremely literal way of doing it, but this introduction is brief.
            Rect backgroundRect = new Rect(0, 0, Screen.width, Screen.height);
            GUI.DrawTexture(backgroundRect, splashBackground); 
            
            // Centers the texture. A screen 1024 wide with a texture 512 wide gives x = 256.
            Rect splashRect = new Rect((Screen.width-licenseSplash.width)/2f, (Screen.height-licenseSplash.height)/2f,licenseSplash.width, licenseSplash.height);
            GUI.DrawTexture(splashRect, licenseSplash); 
            
            GUI.color = Color.white;
    }
    
    // Draws a caption and its value on one line.
    public void PropertyLabel(string caption, object value) {
        GUILayout.BeginHorizontal();
            GUILayout.Label(caption);
            GUILayout.FlexibleSpace();
            // value must not be null.
            GUILayout.Label(value.ToString());
        GUILayout.EndHorizontal();
    }
}
