/*
 * Runs a dependency graph of UI animation groups, where each Node holds animations, a delay and
 * parent nodes, and starts only after every non-null parent is completed. Every AddNode overload
 * ends in AddNode(Node, string[]), which records the node both in nodesList and in a dictionary
 * keyed by id that is built lazily from nodesList. Play stops all animations and enables the
 * component. Update then advances each node with Time.deltaTime and disables the component once
 * all nodes are completed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIAnimationComposer : MonoBehaviour
{
	/// <summary>
	/// Built on first access of nodes; after that, AddNode keeps it in step with nodesList.
	/// </summary>
	private Dictionary<string, Node> _nodes;
	public bool runOnStart;
	public List<Node> nodesList = new List<Node>();

	/// <summary>
	/// Fills the dictionary from nodesList on first read; two list entries with the same id make
	/// Dictionary.Add throw an ArgumentException.
	/// </summary>
	public Dictionary<string, Node> nodes
	{
		get
		{
			if (_nodes == null)
			{
				_nodes = new Dictionary<string, Node>();
				foreach (var it in nodesList)
				{
					_nodes.Add(it.id, it);
				}
			}
			return _nodes;
		}
	}
	private bool _isPlaying;

	/// <summary>
	/// Reports playing only while the component is also enabled. The setter writes both flags, so
	/// setting it is what starts and stops Update.
	/// </summary>
	public bool isPlaying
	{
		get { return _isPlaying && enabled; }
		protected set { enabled = _isPlaying = value; }
	}

	void Awake()
	{
		// Keeps Update from running until Play is called.
		if (!runOnStart) enabled = false;
	}

	void Start()
	{
		if (runOnStart) Play();
	}

	[Serializable]
	public class Node
	{
		public string id;
		public UIAnimation[] animations;
		public float delay;
		public Action<string> onNodeComplete;
		public List<Node> parentNodes = new List<Node>();

		/// <summary>
		/// A node only moves forward, from Waiting to Delaying, Playing and Completed; Reset
		/// returns it to Waiting.
		/// </summary>
		private enum State
		{
			Waiting,
			Delaying,
			Playing,
			Completed
		}
		State _state;
		float _delay;

		public void Reset()
		{
			_state = State.Waiting;
		}

		public bool IsCompleted()
		{
			return _state == State.Completed;
		}

		/// <summary>
		/// The three state checks are sequential ifs, so one call can pass through several states.
		/// With delay 0 and dt 0.016, Waiting becomes Delaying, _delay drops to -0.016 so the
		/// animations play, and the Playing check runs in the same call.
		/// </summary>
		public void Update(float dt)
		{
			if (_state == State.Waiting)
			{
				bool parentsCompleted = true;
				foreach (var parent in parentNodes)
				{
					// Null parents, which AddNode stores for null or unknown ids, are skipped and
					// never block this node.
					if (parent != null && !parent.IsCompleted())
					{
						parentsCompleted = false;
					}
				}

				if (parentsCompleted)
				{
					_state = State.Delaying;
					_delay = this.delay;
				}
			}

			if (_state == State.Delaying)
			{
				_delay -= dt;
				// The test is strictly below zero, so even a delay of 0 needs one positive dt.
				if (_delay < 0f)
				{
					// zmien stan na odtwarzanie animacji
					_state = State.Playing;

					foreach (var it in animations)
					{
						it.Play();
					}
				}
			}

			if (_state == State.Playing)
			{
				// sprawdz czy startujemy stan Completed
				bool anyPlaying = true;
				// The flag stays true only when no animation reports isPlaying, and that case
				// marks the node Completed.
				foreach (var it in animations)
				{
					if (it.isPlaying)
					{
						anyPlaying = false;
					}
				}

				if (anyPlaying)
				{
					// zostalo zakonczone
					_state = State.Completed;
					// wywylanie eventa
					if (onNodeComplete != null) onNodeComplete(id);
				}
			}
		}
	}

	/// <summary>
	/// A duplicate id is logged and the stored node is returned, leaving the new one unattached.
	/// Each afterNodes entry adds one parent, which is null when the id is null or unknown (unknown
	/// ids also log a warning), so that entry is never waited on. The accepted node then becomes
	/// the default parent for AddNextNode.
	/// </summary>
	public Node AddNode(Node node, string[] afterNodes)
	{
		// Reading nodes here first builds the dictionary from nodesList, so serialized nodes also
		// count as duplicates.
		if (nodes.ContainsKey(node.id))
		{
			Debug.LogError(String.Format("Node id: {0} already exists", node.id));
			return nodes[node.id];
		}

		for (int i = 0; afterNodes != null && i < afterNodes.Length; i++)
		{
			Node nparent = null;
			string afterNode = afterNodes[i];

			if (afterNode != null)
			{
				nodes.TryGetValue(afterNode, out nparent);
				if (nparent == null)
				{
					Debug.LogWarning("Wrong node id: " + afterNode);
				}
			}
			node.parentNodes.Add(nparent);
		}

		nodes.Add(node.id, node);
		nodesList.Add(node);
		_lastAddedNodeId = node.id;

		return node;
	}

	/// <summary>
	/// Holds null before any node is added, which AddNextNode turns into a null parent, meaning no
	/// dependency.
	/// </summary>
	string _lastAddedNodeId;

	public Node AddNode(string id, params UIAnimation[] animations)
	{
		return AddNode(id, (string[])null, animations);
	}

	public Node AddNode(string id, string[] afterNodes, params UIAnimation[] animations)
	{
		return AddNode(id, 0f, null, afterNodes, animations);
	}

	public Node AddNode(string id, string afterNode, params UIAnimation[] animations)
	{
		return AddNode(id, 0f, null, afterNode, animations);
	}

	public Node AddNode(string id, float delay, string[] afterNodes, params UIAnimation[] animations)
	{
		return AddNode(id, delay, null, afterNodes, animations);
	}

	public Node AddNode(string id, float delay, string afterNode, params UIAnimation[] animations)
	{
		return AddNode(id, delay, null, afterNode, animations);
	}

	public Node AddNode(string id, float delay, Action<string> onNodeComplete, string afterNode,
		params UIAnimation[] animations)
	{
		// A single id is wrapped in a one-element array; a null id gives a null parent and no
		// waiting.
		return AddNode(id, delay, onNodeComplete, new string[] {afterNode}, animations);
	}

	public Node AddNode(string id, float delay, Action<string> onNodeComplete, string[] afterNodes,
		params UIAnimation[] animations)
	{
		Node n = new Node()
		{
			id = id,
			delay = delay,
			animations = animations,
			onNodeComplete = onNodeComplete
		};
		return AddNode(n, afterNodes);
	}

	public Node AddNextNode(string id, params UIAnimation[] animations)
	{
		return AddNextNode(id, 0f, null, animations);
	}

	public Node AddNextNode(string id, float delay, params UIAnimation[] animations)
	{
		return AddNextNode(id, delay, null, animations);
	}

	/// <summary>
	/// Chains after the last added node, so successive calls build a linear sequence.
	/// </summary>
	public Node AddNextNode(string id, float delay, Action<string> onNodeComplete, params UIAnimation[] animations)
	{
		return AddNode(id, delay, onNodeComplete, new string[] {_lastAddedNodeId}, animations);
	}

	public void Stop()
	{
		// A node whose animations array is null makes Array.ForEach throw.
		foreach (var node in nodes)
		{
			Array.ForEach(node.Value.animations, a => a.Stop());
		}
		isPlaying = false;
	}

	/// <summary>
	/// Does nothing while already playing. Stop runs first so every animation starts from a stopped
	/// state, then the setter enables the component. Node states are not reset here.
	/// </summary>
	public void Play()
	{
		if (isPlaying) return;
		Stop();
		isPlaying = true;
	}

	void Update()
	{
		// Covers the component being enabled elsewhere while _isPlaying is false.
		if (!isPlaying)
		{
			enabled = false;
			return;
		}

		bool allCompleted = true;
		foreach (var n in nodes)
		{
			var node = n.Value;
			node.Update(Time.deltaTime);
			if (!node.IsCompleted())
			{
				allCompleted = false;
			}
		}

		// Setting this to false also disables the component and ends the per-frame updates.
		if (allCompleted) isPlaying = false;
	}
}
