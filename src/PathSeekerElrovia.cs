using UnityEngine;
using System.Collections;
using PathLibrary;

/// <summary>
/// Moves only through velocity changes on its rigidbody plus a hand-applied gravity force. It
/// registers with PathControlElrovia.Instance in Start and unregisters in Kill.
/// </summary>
[RequireComponent (typeof (Rigidbody))]
public class PathSeekerElrovia : MonoBehaviour , ISearchMonitor {
    
    // When a seeker returns a solution, the result is stored in this path.
    ArrayList path;

    // A seeker finds a path.
    Seeker seeker;

    // Whether the seeker is grounded.
    bool grounded = false;  

    // The final destination for the seeker.
    Vector3 destination;

    // The direction that the seeker will travel to get to its destination.
    Vector3 lineOfSight;

    //Animation Pool
    AnimationState run;
    AnimationState walk;
    AnimationState idle;

    //Current smoothed speeds and direction
    private float smoothedSpeed = 0;
    private float turnSpeedFactor;


    public float timeAtDestination = 0;

    // Search settings
    public string[] requiredTags;
    public string[] excludedTags;
    public float maxFrameTime = 0.01f;

    // Movement settings
    public float speed = 0.37f;
    public float turnSpeed = 0.8f;
    public float turnEffect = 0.12f;
    public float maxVelocityChange = 0.01f;
    public float gravity = 1f;
    public float radius = 0.92f;
    public float arrivalRadius = 0.98f;
    public float walkSpeed = 0.86f;
    public float runSpeed = 3.2f;
    public float idleThreshold = 0.3f;
    public float speedSmoothing = 8f;
    
    void Start () {
        
        // Gravity is added by hand in FixedUpdate, so leaving useGravity on would apply it twice.
        // Rotation is frozen so that facing comes only from LookAt in Update.
        rigidbody.useGravity = false;
        rigidbody.freezeRotation = true;
        
        grounded = true;
        
        // Get all the animations and set up their layers and weights. Stop all animations first.
        animation.Stop();
        
        idle = animation["idle"];
        walk = animation["walk"];
        run = animation["runSlow"];

        //Make everything loop
        animation.wrapMode = WrapMode.Loop;
        
        //Make it animate in sync
        animation.SyncLayer(0);
        
        //Set the layers and weights used for blending.
        idle.layer = -1;
        // Idle sits on layer -1 beneath walk and run, so it shows through as their weights fade
        // toward zero.
        idle.enabled = true;
        idle.weight = 1;
        
        walk.layer = 0;
        walk.enabled = true;
        walk.weight = 1;
        
        run.layer = 1;
        run.enabled = false;
        run.weight = 0;

        lineOfSight = transform.forward;
        
       

        PathControlElrovia.Instance.AddSeeker(this);
    }

    public void Kill() {
        
        PathControlElrovia.Instance.RemoveSeeker(this);

        if (seeker != null) {   
            seeker.Stop();
            seeker.Kill();
        }
        
        Object.Destroy(this.gameObject);
    }
    
    public void Update()
    {
        if (path == null) {
            // Without a path, start seeking the waypoint, or a random position in auto mode.
            if (seeker == null || (!seeker.Seeking && !PathControlElrovia.Instance.autoMode)) {
                GoTo(PathControlElrovia.Instance.GetWaypointPosition());
            }
            else if (seeker == null || (!seeker.Seeking && PathControlElrovia.Instance.autoMode)){
                // This branch runs only when a seeker exists, is not seeking and auto mode is on,
                // because a null seeker always takes the first branch.
                GoTo(PathControlElrovia.Instance.GetRandomPosition());
            }
            return;
        }
        
        Vector3 aheadPosition;
        
        // The first connection in the path leads to the node currently being headed for. An "ahead position" is
        // projected along the seeker's forward direction; if it falls outside that node, the nearest point of the
        // node is used instead.
        
        if (path.Count > 0) {

            // After OnSearchCompleted prepends its connection, path[0].To is the first node of the
            // found route.
            ConnectionAsset next = (ConnectionAsset)path[0];
            ConnectionAsset last = (ConnectionAsset)path[path.Count - 1];

            // DEBUG OUTPUT

            Debug.DrawLine(this.transform.position, next.To.AbsolutePosition, Color.magenta);
            for (int i = 1; i < path.Count; i++) {

                ConnectionAsset connection = (ConnectionAsset)path[i];
                Debug.DrawLine(connection.From.AbsolutePosition, connection.To.AbsolutePosition, Color.white);
            }
            Debug.DrawLine(last.To.AbsolutePosition, destination, Color.blue);

            // An angle under 90 degrees means the node is in front of the seeker.
            if (Vector3.Angle(this.transform.forward, next.To.AbsolutePosition - this.transform.position) < 90) {
                // Projecting onto forward keeps the node's depth but straightens the heading. With
                // forward (0,0,1) and the node at offset (3,0,4), the ahead position is 4 units
                // straight ahead.
                aheadPosition = this.transform.position + Vector3.Project(next.To.AbsolutePosition - this.transform.position, this.transform.forward * (next.To.AbsolutePosition - this.transform.position).magnitude);
        
                // If the ahead position is outside the next node, use the nearest point in or on the node instead,
                // which gets the seeker back on the path.

                if (!next.To.ContainsPoint(aheadPosition)) {
                    aheadPosition = next.To.GetNearestPoint(this.transform.position, radius);
                }
            } else {
                // The node is beside or behind the seeker, so it steers straight at the node's
                // nearest point.
                aheadPosition = next.To.GetNearestPoint(this.transform.position, radius);
            }
        } else {
            // Head towards the destination, since we don't have a waypoint path.
            aheadPosition = destination;
        }

        // Draw intercept funnel
        Debug.DrawLine(this.transform.position, aheadPosition, Color.blue);
        Debug.DrawLine(aheadPosition, aheadPosition + Vector3.Cross((aheadPosition - this.transform.position).normalized, this.transform.up) * radius, Color.blue);
        Debug.DrawLine(aheadPosition, aheadPosition - Vector3.Cross((aheadPosition - this.transform.position).normalized, this.transform.up) * radius, Color.blue);

        // The ahead position is where the seeker needs to head towards, but this can't happen instantly. To make the
        // movement appear smooth, interpolate towards that point using deltatime and the turn speed.
        lineOfSight = aheadPosition - this.transform.position;
        // Flattening to the horizontal plane keeps LookAt from pitching the model.
        lineOfSight.y = 0;
        lineOfSight.Normalize();

        // The blend moves deltaTime * turnSpeed of the way per frame, about 0.013 at 60 fps with
        // turnSpeed 0.8.
        lineOfSight = Vector3.Lerp(this.transform.forward, lineOfSight, Time.deltaTime * turnSpeed);

        // turnSpeedFactor allows the seeker to slow down when turning.
        turnSpeedFactor = (this.transform.forward - lineOfSight).magnitude * turnEffect;

        // Point the seeker towards where it needs to go.

        this.transform.LookAt(transform.position + lineOfSight);

        // Smoothed speed allows the animations to blend and the seeker to accelerate towards the walk speed.
        smoothedSpeed = Mathf.Lerp(smoothedSpeed, walkSpeed, Time.deltaTime * speedSmoothing);

        // Weighs the animation as a function of the interpolator (smoothedSpeed)

        float runWeight = Mathf.InverseLerp(walkSpeed, runSpeed, Mathf.Abs(smoothedSpeed));

        // InverseLerp returns a value between 0 and 1, which is used to blend the run and walk animations.
        
        walk.speed = smoothedSpeed;

        float weightSum;


        // Under idleThreshold, walk and run fade at 5 per second, leaving idle visible.
        if (Mathf.Abs (smoothedSpeed) < idleThreshold) {
            Debug.Log ("smoothedSpeed is < than idleThreshold, so should be standing!!!!!");
            run.weight -= Time.deltaTime * 5;
            walk.weight -= Time.deltaTime * 5;
        }
        
        else {
            // The total weight rises by 12 per second up to 1 and is then split by runWeight. For
            // example, 0.25 gives run 0.25 and walk 0.75.
            weightSum = run.weight + walk.weight;
            weightSum += Time.deltaTime * 12;
            weightSum = Mathf.Clamp01(weightSum);
            run.weight = runWeight * weightSum;
            walk.weight = (1 - runWeight) * weightSum;
        }     
    }
    
    public void FixedUpdate() {

        Vector3 velocity;

        // A seeker that falls below y = -20 is removed. The return skips adding forces to the
        // destroyed object.
        if (rigidbody.position.y < -20) {
            Kill();
            return;
        }
        
        if (path != null) { 
        // Check ahead in a path, and see if it's close enough to its desination for the next node to be used.
            if (path.Count > 0) {

                // The next node is consumed once its nearest point is within radius +
                // arrivalRadius. With the defaults that is 0.92 + 0.98 = 1.9 units. At most one
                // node is consumed per physics step.
                Vector3 toNextNode = ((ConnectionAsset)path[0]).To.GetNearestPoint(this.transform.position, radius) - this.transform.position;
            
                // Find the nearest point on (or in) the next node and see if it's within the combined radius. The arrivalRadius
                // is the slack so that a seeker won't have to overlap perfectly to get to the next node.

                if (toNextNode.magnitude <= radius + arrivalRadius) {
            
                    // Remove the node from the front of the path.
                    path.RemoveAt(0);
                }
            }
           
           
            // Check distance between seeker's position and the destination. If it's less than the arrival radius then
            // we're there. Remove the path and kill the seeker.

            if ((destination - this.transform.position).magnitude < arrivalRadius) {
                // Once the path is cleared, Update stops steering and goes back to requesting a
                // destination.
                path = null;
                seeker.Kill();
            }
            // Otherwise, add velocity.
            else if (grounded) {

                // Move along the line of sight, slowed down while turning.
                velocity = lineOfSight * (smoothedSpeed - turnSpeedFactor);

                // VelocityChange ignores mass, so each step sets the horizontal velocity directly
                // to the target.
                Vector3 velocityChange = velocity - rigidbody.velocity;

            
                // We never want the seeker flying into the air, so make sure its y is set to 0.
                velocityChange.y = 0;

                // Add the force. Because the velocity change has been calculated, just use ForceMode.VelocityChange.
                rigidbody.AddForce(velocityChange,ForceMode.VelocityChange);
            }
        }

        // Apply gravity manually, since the rigidbody's own gravity is turned off.
        rigidbody.AddForce(new Vector3 (0, -gravity * rigidbody.mass, 0));
    }
    
    
    // The seeker monitor. We get a message when a search is completed, when the search fails, and when the seeker
    // is invalidated. When the seeker is invalidated, the path request is reissued.
    
    public void OnSearchCompleted(Seeker seeker) {
        
        // Callbacks from a seeker already replaced by GoTo are ignored.
        if (seeker != this.seeker) {
            Debug.LogError("OnSearchCompleted: Not my seeker!");
            return;
        }
        
        path = seeker.Solution;
        destination = seeker.To;

        // An empty solution stays as the path, and Update then steers straight at destination.
        if (path.Count == 0)
        {
            timeAtDestination += Time.deltaTime;
            walk.weight = 0;
            
            return;
        }
        
        // Prepend a connection leading into the first node of the path.
         path.Insert (0, new ConnectionAsset(null,((ConnectionAsset)path[0]).From,radius*2f,((ConnectionAsset)path[path.Count-1]).Collection));
        
        // This returns before timeAtDestination is reset.
        if (seeker.Start == seeker.End) {
            Debug.Log("Start is end");
            return;
        }
        else {
            timeAtDestination = 0;
        }
        
        string route="(Start)";
        foreach (ConnectionAsset connection in path)
            route += " -> " + connection.To;

        route += " -> (End)";
    }

    public void OnSearchFailed(Seeker seeker) {     
        if (seeker != this.seeker) {
            Debug.LogError("OnSearchCompleted: Not my seeker!");
            return;
        }
        
        Debug.LogError("Search failed");
        // A null seeker makes Update request the waypoint next, in auto mode too.
        this.seeker.Kill();
        this.seeker = null;
    }
    
    public void OnSeekerInvalidated (Seeker seeker) {
        
        if (seeker != this.seeker) {
            Debug.LogError("OnSearchCompleted: Not my seeker!");
            return;
        }
        
        path = null;
        // The same target is searched again with a cache lifespan of zero.
        GoTo(seeker.To, false);
    }

    // Go to a destination.

    public void GoTo (Vector3 destination) {
        GoTo(destination, true);
    }
    
    public void GoTo (Vector3 destination, bool doCache) {
        // Kill the previous seeker and make a new one.
        if (seeker != null) {
            // The old seeker is killed first, and its late callbacks fail the ownership check.
            seeker.Kill();
        }
        
        // Make a new seeker and configure it.
        seeker = new Seeker (this.transform.position, destination, maxFrameTime, radius, requiredTags, excludedTags, false, null);
        
        if (doCache == false) seeker.CacheLifespan = 0;
        
        // Only search when valid start and end nodes have been found.
        if (seeker.Start != null && seeker.End != null) {
            // Add this monitor to the seeker so we can get the solution back.
            seeker.AddMonitor(this);
            
            // Command the control to start the seeker.
            Control.Instance.StartSeeker(seeker);
        }
    }
    
    public void OnGUI () {
    }
    
    public void OnDrawGizmos () {
        Gizmos.color = Color.red;
        // The sphere shows the radius used for node arrival and for the steering funnel.
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
