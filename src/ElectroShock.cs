/*
 * Spreads an electric shock over a character's transform hierarchy, starting from the transform
 * with a rigidbody that lies nearest the hit. A tree of SpreadTreeNode objects follows both child
 * and parent links away from the start bone and stops at named weapon and info nodes. Each node
 * holds the shared emitter for half its start lifetime, then hands it to all of its children,
 * emitting one particle partway along each link. The root is re-seeded whenever it hands off. A
 * looping sound plays at the start bone. Light flashes appear for each particle when the quality
 * setting allows and the victim is dead.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.SoundManager;

public class ElectroShock : CharacterElementalShock {
	protected class SpreadTreeNode {
		public static string[] SpreadInterruptList = new string[] {
			"magazine1",
			"weapon1",
			"magazine2",
			"weapon2",
			"CharInfo"
		};

		public static bool IsInSpreadInterruptList(Transform nodeTransform) {
			foreach (string it in SpreadInterruptList) {
				if (it == nodeTransform.name) {
					return true;
				}
			}
			return false;
		}

		public SpreadTreeNode nodeParent;
		public Transform nodeTransform;
		public List<SpreadTreeNode> nodeChildren;

		public ParticleSystem emitter;
		public float emissionTimeLeft;

		public SpreadTreeNode(Transform root, Transform transform, SpreadTreeNode parent) {
			nodeParent = parent;
			nodeTransform = transform;
			nodeChildren = new List<SpreadTreeNode>();

			// A node built on the hierarchy root gets no children, so the spread never passes
			// through the root.
			if (nodeTransform != root) {
				Transform nodeTransformParent = nodeParent != null ? nodeParent.nodeTransform : null;

				for (int i = 0; i < nodeTransform.childCount; ++i) {
					// The link back to the node this branch came from is skipped, so each branch
					// only moves away from its origin.
					if (nodeTransform.GetChild(i) != nodeTransformParent && !IsInSpreadInterruptList(nodeTransform.GetChild(i))) {
						nodeChildren.Add(new SpreadTreeNode(root, nodeTransform.GetChild(i), this));
					}
				}

				// The parent is treated as one more neighbour, unless it is the origin, the root
				// or an interrupt node.
				if (nodeTransform.parent != nodeTransformParent && nodeTransform.parent != root && !IsInSpreadInterruptList(nodeTransform.parent)) {
					nodeChildren.Add(new SpreadTreeNode(root, nodeTransform.parent, this));
				}
			}

			emitter = null;
			emissionTimeLeft = 0.0f;
		}

		public void Update(System.Action<Vector3> onEmitParticle) {
			if (emitter) {
				emissionTimeLeft -= Time.deltaTime;

				if (emissionTimeLeft <= 0.0f) {
					foreach (SpreadTreeNode it in nodeChildren) {
						it.emitter = emitter;
						// Each child receives the shared emitter and a countdown of half its start
						// lifetime.
						it.emissionTimeLeft = emitter.startLifetime * 0.5f;

						if (nodeTransform && it.nodeTransform) {
							// The emitter is moved to a random point 25–75% of the way from this
							// node to the child, and one particle is emitted there.
							emitter.transform.position = nodeTransform.position + Random.Range(0.25f, 0.75f) * (it.nodeTransform.position - nodeTransform.position);
							emitter.Emit(1);

							if (onEmitParticle != null) {
								onEmitParticle(emitter.transform.position);
							}
						}
					}

					emissionTimeLeft = 0.0f;
					emitter = null;
				}
			}

			// Every node recurses every frame, including the ones that are idle, so the countdowns
			// all advance.
			foreach (SpreadTreeNode it in nodeChildren) {
				it.Update(onEmitParticle);
			}
		}

		public bool IsActive() {
			if (emitter != null) {
				return (true);
			}

			// A node stays active while its transform still exists, so the tree ends only when the
			// emitter is idle and its transforms are gone.
			if (nodeTransform != null) {
				return (true);
			}

			foreach (SpreadTreeNode it in nodeChildren) {
				if (it.IsActive()) {
					return (true);
				}
			}

			return (false);
		}
	}

	private SpreadTreeNode _spreadTree;
	private bool _loop;
	private ISoundEffectInstance _soundEffectInstance;

	private void FlattenHierarchy(Transform root, ref List<Transform> result) {
		result.Add(root);
		for (int i = 0; i < root.childCount; ++i) {
			FlattenHierarchy(root.GetChild(i), ref result);
		}
	}

	private Transform GetNearestTransform(Transform root, Vector3 targetPosition) {
		List<Transform> hierachy = new List<Transform>();
		FlattenHierarchy(root, ref hierachy);
		// The root is the fallback. Only transforms with a rigidbody can replace it, and the
		// closest one by squared distance wins.
		Transform result = root;

		foreach (Transform it in hierachy) {
			if (it.rigidbody == null) {
				continue;
			}

			if ((targetPosition - it.position).sqrMagnitude < (targetPosition - result.position).sqrMagnitude) {
				result = it;
			}
		}

		return (result);
	}

	protected override void OnDestroy() {
		// The sound instance is stopped and released together with the component.
		if (_soundEffectInstance != null) {
			_soundEffectInstance.Stop();
			_soundEffectInstance.Dispose();
		}
		base.OnDestroy();
	}

	protected override void Start() {
		base.Start();

		if (_victim) {
			// The start bone is chosen from the point passed to Init.
			Transform startBone = GetNearestTransform(_victim.transform, _initialPosition);
			_spreadTree = new SpreadTreeNode(_victim.transform, startBone, null);
			_spreadTree.emitter = Scene.EffectsManager.electroShock;
			_spreadTree.emissionTimeLeft = _spreadTree.emitter.startLifetime * 0.5f;
			_loop = true;

			// Sound
			ISoundEffect soundEffect = SoundManager.Instance.GetEffect("electric_hit");
			if( soundEffect != null ) {
				_soundEffectInstance = soundEffect.SpawnInstance();
				_soundEffectInstance.position = _spreadTree.nodeTransform.position;
				_soundEffectInstance.Play();
			}
		}
	}

	protected override void Update() {
		if (Singleton.quality.ElectroShockLightEnabled) {
			_spreadTree.Update(OnEmitParticle);
		} else {
			_spreadTree.Update(null);
		}

		// _loop is only ever set to true, so once the root has handed off, it gets the emitter
		// again and the pulse repeats until the base lifetime ends the shock.
		if (_loop && _spreadTree.emitter == null) {
			_spreadTree.emitter = Scene.EffectsManager.electroShock;
			_spreadTree.emissionTimeLeft = _spreadTree.emitter.startLifetime * 0.5f;
		}

		if (!_spreadTree.IsActive()) {
			Destroy(this);
			return;
		}

		base.Update();
	}

	private void OnEmitParticle(Vector3 position) {
		if (_victim && !_victim.IsAlive()) {
			// Flashes use a fixed colour and appear only for dead victims.
			Scene.EffectsManager.ShowDynamicLightFlash(position, _victim.gameObject, Util.ColorFromBytes(85, 89, 224, 255));
		}
	}
}
