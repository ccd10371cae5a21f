/*
 * A touch-driven building game, run from the component on the camera, whose state centres on
 * `last`, the piece being edited. One-finger drags orbit the camera around `last` and change its
 * distance, and taps on layer-8 colliders move or extend that piece. OnGUI buttons spawn cubes or
 * one bomb, undo, toggle gravity, pick colours and detonate. `menu` chooses which GUI block runs:
 * 0 is the main controls, 2 is the colour picker and 4 is detonation. Finished pieces move to
 * layer 1, which getPlace and getHeight test so that new pieces stack on earlier ones.
 */
using UnityEngine;

public class control : MonoBehaviour {
	
	private Transform my;
	public Transform last;
	public GameObject arrows;
	public GameObject projector;
	private bool bomb;
	/// <summary>
	/// Slider value in percent, from 0 to 100; explode maps it to a velocity change.
	/// </summary>
	private float bombStrength = 50;
	public GUIStyle colorPicker;
	public GUIStyle colorShower;
	private bool explo;
	/// <summary>
	/// Counts spawned cubes and names each one "cube"+count, so undo can find the previous cube by
	/// name.
	/// </summary>
	private int created = 0;
	/// <summary>
	/// Camera distance from `last`, kept between mindist and 70 by Update.
	/// </summary>
	private float distance = 9;
	private float mindist = 7;
	public GUIStyle exploder;
	public GUIStyle explodertap;
	public GUIStyle bombr;
	public GUIStyle cuber;
	public GUIStyle restartr;
	public GUIStyle colorr;
	public GUIStyle label;
	public GUIStyle gravity;
	public GUIStyle nogravity;
	public GUIStyle undo;
	public GUIStyle toogleOn;
	public GUIStyle toogleOff;
	private GUIStyle toogle;
	private GUIStyle grav;
	private bool toogl = false;
	private bool undoOn = false;
	public Texture2D slider;
	public Texture2D thumb;
	public GameObject explosion;
	private int menu;
	private Color c = Color.blue;
	private bool gravityOn;

	void Start () {
		toogle = toogleOn;
		grav = gravity;
		my = transform;
		label.fontSize = (int)(Screen.height*0.06f);
	}
	
	void Update () {
		// While the colour picker is open, a drag is left to the picker, so it does not also orbit
		// or zoom.
		if (menu!=2 && Input.touchCount==1) {
			if (Input.touches[0].phase == TouchPhase.Moved) {
				Vector2 delta = Input.touches[0].deltaPosition;
				// The pixel thresholds ignore small jitter, and each horizontal pixel turns the
				// camera 0.35 degrees around the piece.
				if (Mathf.Abs(delta.x)>2) {
					my.RotateAround(last.position, Vector3.up, Input.touches[0].deltaPosition.x*0.35f);
				}
			}
			if (Input.touches[0].phase == TouchPhase.Moved) {
				Vector2 delta = Input.touches[0].deltaPosition;
				if (Mathf.Abs(delta.y)>4) {
					// A vertical drag of 10 pixels adds 0.8 to distance before the clamp.
					distance = Mathf.Clamp(distance+Input.touches[0].deltaPosition.y*0.08f, mindist, 70);
				}
			}
			if (!explo && Input.touches[0].phase == TouchPhase.Began) {
				RaycastHit hit;
				// The ray reaches 200 units and tests only layer 8; the hit collider's name is
				// passed to move as the direction.
				if(Physics.Raycast (my.camera.ScreenPointToRay (new Vector3(Input.touches[0].position.x, Input.touches[0].position.y)), out hit, 200, 1<<8)) {	
					move(hit.collider.transform.name);
				}
			}
		}
		
		if (last) {
			Vector3 delta = my.position-last.position;
			// The direction from the piece is kept, but the height is replaced: at distance 9 the
			// camera sits 7.2 units above the piece.
			Vector3 posForCam = delta.normalized*distance+last.position;
			my.position = new Vector3(posForCam.x, last.position.y+distance*0.8f, posForCam.z);
			my.LookAt(last);	
		}
		
	}
	
	void OnGUI() {
		GUI.skin.horizontalSlider.fixedHeight = Screen.height*0.06f;
		GUI.skin.horizontalSliderThumb.fixedHeight = Screen.height*0.06f;
		GUI.skin.horizontalSliderThumb.fixedWidth = Screen.height*0.06f;
		GUI.skin.horizontalSliderThumb.normal.background = thumb;
		GUI.skin.horizontalSlider.normal.background = slider;
		
		if (menu==0) {
			// Restart needs a double tap as well as the button press.
			if (GUI.Button(new Rect(Screen.width*0.02f, Screen.height*0.77f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, restartr) &&Input.touchCount==1 && Input.touches[0].tapCount==2) {
				Application.LoadLevel(Application.loadedLevel);
			}

			
			if (!explo) {
				// Undo destroys the current cube and takes back the one named with the lowered
				// count, making it kinematic on layer 0 so it can be edited again.
				if (created>0 && undoOn && GUI.Button(new Rect(Screen.width*0.98f-Screen.height*0.15f, Screen.height*0.31f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, undo)) {
					Destroy(last.gameObject);
					created--;
					last = GameObject.Find("cube"+created.ToString()).transform;
					last.gameObject.layer = 0;
					last.rigidbody.isKinematic = true;
					arrows.transform.parent = last;
					arrows.transform.localPosition = Vector3.zero;
					arrows.transform.localRotation = Quaternion.identity;
					last.rotation = Quaternion.identity;
					audio.PlayOneShot(Resources.Load("click") as AudioClip);
				}

				// The toggle switches move between sliding the piece and adding a new cube, and it
				// is shown only for Player-tagged pieces.
				if (last.tag == "Player" && GUI.Button(new Rect(Screen.width*0.98f-Screen.height*0.15f, Screen.height*0.77f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, toogle)) {
					toogl = !toogl;
					toogle = toogl ? toogleOff : toogleOn;
					audio.PlayOneShot(Resources.Load("click") as AudioClip);
				}
				if (GUI.Button(new Rect(Screen.width*0.98f-Screen.height*0.15f, Screen.height*0.08f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, grav)) {
					gravityOn = !gravityOn;
					grav = gravityOn ? nogravity : gravity;
					// The piece under edit is skipped, so it stays kinematic while it is
					// positioned.
					foreach(GameObject x in GameObject.FindGameObjectsWithTag("Player")) {
						if (last.gameObject!=x) {
							x.rigidbody.isKinematic = !gravityOn;
							x.rigidbody.WakeUp();
						}
					}
				}
				
				if (GUI.Button(new Rect(Screen.width*0.02f, Screen.height*0.08f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, cuber)) {
					// The current piece is frozen into layer 1 first, so getPlace treats it as an
					// obstacle for the new cube placed above it.
					last.gameObject.layer = 1;
					if (last.rigidbody) last.rigidbody.isKinematic = !gravityOn;
					last = ((GameObject)Instantiate(Resources.Load("Cube"), getPlace(Vector3.up), Quaternion.identity)).transform;
					created++;
					undoOn = true;
					last.name = "cube"+created.ToString();
					last.renderer.material.color = c;
					arrows.transform.parent = last;
					arrows.transform.localPosition = Vector3.zero;
					audio.PlayOneShot(Resources.Load("click") as AudioClip);
				}
				
				if (last.tag == "Player" && GUI.Button(new Rect(Screen.width*0.02f, Screen.height*0.31f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, colorr)) {
					menu=2;
					audio.PlayOneShot(Resources.Load("click") as AudioClip);
				}
				
				// Only one bomb can be placed; once it is, this slot becomes the detonate button,
				// which also needs a double tap.
				if (!bomb) {
					if (GUI.Button(new Rect(Screen.width*0.02f, Screen.height*0.54f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, bombr)) {
						last.gameObject.layer = 1;
						if (last.rigidbody) last.rigidbody.isKinematic = !gravityOn;
						last = ((GameObject)Instantiate(Resources.Load("bomb"), getPlace(Vector3.up),Quaternion.identity)).transform;
						bomb = true;
						toogl = false;toogle = toogleOn;
						undoOn = false;
						arrows.transform.parent = last;
						arrows.transform.localPosition = Vector3.zero;
						audio.PlayOneShot(Resources.Load("click") as AudioClip);
					}
				} else {
					
					if (GUI.Button(new Rect(Screen.width*0.02f, Screen.height*0.54f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, explodertap) && Input.touchCount==1 && Input.touches[0].tapCount==2) {
						undoOn = false;
						menu = 4;
						// Setting mindist as well keeps the player from zooming in closer than 30
						// after this.
						mindist = distance = 30;
						arrows.SetActive(false);
						projector.SetActive(false);
						explo = true;
						audio.PlayOneShot(Resources.Load("click") as AudioClip);
						// Cubes can still be added after the bomb, so `last` is pointed back at
						// the bomb before detonation.
						last = GameObject.FindGameObjectWithTag("bomb").transform;
					}
					if (last.tag=="bomb") {
						GUI.Label(new Rect(Screen.width*0.4f, Screen.height*0.9f, Screen.width*0.2f, Screen.height*0.1f), "POWER: "+Mathf.Round(bombStrength).ToString()+"%", label);
						bombStrength = GUI.HorizontalSlider(new Rect(Screen.width*0.25f, Screen.height*0.85f, Screen.width*0.5f, Screen.height*0.05f), bombStrength, 0, 100);
					}
				}
			}
			
		}
			
		if (menu==2) {
			if (GUI.RepeatButton(new Rect(0, 0, Screen.width/2, Screen.height), string.Empty, colorPicker)) {
				Vector2 ev = Event.current.mousePosition;
				// Maps the touch in the left half to a texture pixel; with a half-width of 500,
				// x=250 and a texture width of 256, x becomes 128.
				int x = (int)(ev.x/(Screen.width/2)*colorPicker.normal.background.width);
				int y = (int)(ev.y/Screen.height*colorPicker.normal.background.height);
				// The row is flipped because GUI y grows downward while GetPixel counts rows from
				// the bottom.
				c = colorPicker.normal.background.GetPixel(x, colorPicker.normal.background.height-y);
			}
			GUI.backgroundColor = c;
			// The colour is applied every frame, so the piece previews it while the picker is
			// open.
			last.renderer.material.color = c;
			if (GUI.Button(new Rect(Screen.width*0.6f, Screen.height*0.4f, Screen.width*0.3f, Screen.height*0.2f), "PICK COLOR", colorShower)) {
				menu=0;
				audio.PlayOneShot(Resources.Load("click") as AudioClip);
			}
		}
		
		if (menu==4) {
			if (GUI.Button(new Rect(Screen.width*0.5f-Screen.height*0.0725f, Screen.height*0.8f, Screen.height*0.15f, Screen.height*0.15f), string.Empty, exploder)) {
				explode();
			}
		}
		
		
	}
	

	
	void move(string action) {
		// Adding a cube moves one full unit and sliding moves half a unit.
		float speed = toogl ? 1 : 0.5f;
		audio.PlayOneShot(Resources.Load("move") as AudioClip);
		Vector3 newPos = Vector3.zero;
		if (action=="zm") {
			newPos = getPlace(speed*Vector3.back);
		} else if (action=="zp") {
			newPos = getPlace(speed*Vector3.forward);
		} else if (action=="xm") {
			newPos = getPlace(speed*Vector3.left);
		} else {
			newPos = getPlace(speed*Vector3.right);
		}
		if (!toogl) last.position = newPos;
		else {
			last.gameObject.layer = 1;
			if (last.rigidbody) last.rigidbody.isKinematic = !gravityOn;
			last = ((GameObject)Instantiate(Resources.Load("Cube"), newPos, Quaternion.identity)).transform;
			created++;
			undoOn = true;
			last.name = "cube"+created.ToString();
			last.renderer.material.color = c;
			arrows.transform.parent = last;
			arrows.transform.localPosition = Vector3.zero;
		}
	}
	
	Vector3 getPlace(Vector3 offset) {
		Vector3 target = last.position+offset;
		Vector3 ret = getHeight(target);
		// The piece drops when the column top is below the target, and it is lifted onto the top
		// when a layer-1 piece already fills the target; with a target at y 3 over an object at y
		// 0, it lands at y 1.
		if (ret.y<target.y || Physics.CheckSphere(target, 0.49f, 1<<1)) {
			return ret;
		} else {
			return target;
		}
	}
	Vector3 getHeight(Vector3 pos) {
		RaycastHit hit;
		// The ray starts 200 units above the point and tests layers 1 and 2; with no hit, the
		// point comes back unchanged.
		if (!Physics.Raycast(pos+Vector3.up*200, Vector3.down, out hit, float.MaxValue, (1<<1)|(1<<2))) return pos;
		// It uses the hit object's pivot height plus 1, not the hit point.
		return new Vector3(pos.x, hit.transform.position.y+1,pos.z);
	}
	
	void explode() {
		// A strength of 0% gives a velocity change of 5, 50% gives 15 and 100% gives 25.
		float power = bombStrength/100*20+5;
		float radius = 25;
		Collider[] col = Physics.OverlapSphere(last.position, radius);
		foreach (Collider x in col) {
			if(x.rigidbody) {
				// Kinematic pieces would ignore the force, so each one is released first.
				x.rigidbody.isKinematic = false;
				x.rigidbody.AddExplosionForce(power, last.position, radius, 0, ForceMode.VelocityChange);
			}
		}
		// The effect object is removed after 10 seconds.
		Destroy(Instantiate(explosion, last.position, Quaternion.identity), 10);
		// The bomb is hidden and its collider is turned off rather than destroyed, so `last` still
		// points to a live object.
		last.renderer.enabled = false;
		last.collider.enabled = false;
		// With explo still true, only the restart button is drawn after this.
		menu = 0;
	}
}
