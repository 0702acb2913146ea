// Stand-in for UnityEngine's Camera, SpriteRenderer, Animator, StateMachineBehaviour,
// ParticleSystem, AudioSource and the asset types (plain engine stand-in for running the game
// without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	// Orthographic, 1280 x 720 pixels, 10 world units high, centred on its object.
	public class Camera : Behaviour {
		/// <summary>
		/// These are fixed at 1280 by 720 in this stub, whereas Unity gives the camera's actual
		/// pixel size on the current screen.
		/// </summary>
		public int pixelWidth { get { return 1280; } }
		public int pixelHeight { get { return 720; } }

		public static Camera main {
			get {
				foreach (Component c in Engine.LiveComponents()) {
					if (c is Camera cam && cam.enabled && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera")) {
						return cam;
					}
				}
				return null;
			}
		}

		float UnitsPerPixel { get { return 5f * 2f / pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * u, c.y + (p.y - pixelHeight / 2f) * u, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w) {
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3((w.x - c.x) / u + pixelWidth / 2f, (w.y - c.y) / u + pixelHeight / 2f, w.z - c.z);
		}
	}

	public class SpriteRenderer : Component {
		public string sortingLayerName = "Default";
	}

	public struct AnimatorStateInfo {
	}

	public class StateMachineBehaviour : ScriptableObject {

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		}
	}

	// A trigger starts a state lasting stateLength seconds; when it ends each behaviour gets OnStateExit.
	public class Animator : Behaviour {
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		public float stateLength = 0.5f;
		[NonSerialized] double stateEnd = -1;

		public void SetTrigger(string name) {
			stateEnd = Engine.time + stateLength;
		}

		/// <summary>
		/// This stub ignores both arguments; Unity stores the value in the named animator
		/// parameter.
		/// </summary>
		public void SetBool(string name, bool value) {
		}

		internal override void Tick() {
			if (!enabled || stateEnd < 0 || Engine.time < stateEnd - 1e-6) {
				return;
			}
			stateEnd = -1;
			foreach (StateMachineBehaviour b in behaviours.ToArray()) {
				try {
					b.OnStateExit(this, default(AnimatorStateInfo), 0);
				} catch (Exception e) {
					Engine.LogException(e);
				}
			}
		}
	}

	public class ParticleSystem : Component {
		public float duration = 1f;

		public void Play() {
		}
	}

	// Play reports "music NAME" through Engine.log.
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;

		public void Play() {
			Engine.log?.Invoke("music " + (clip == null ? "" : clip.name));
		}
	}

	public class AudioClip : Object {
		public AudioClip(string name) {
			this.name = name;
		}
	}

	public class Texture : Object {
	}

	public class Texture2D : Texture {
	}

	public class TextAsset : Object {
		[NonSerialized] string content;

		public TextAsset(string text) {
			content = text;
		}

		public string text { get { return content; } }
	}
}
