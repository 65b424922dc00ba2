using UnityEngine;

// MonoBehaviour with a logger: LogTo names the logger that `log` writes to.
public class MonoBehaviourExt : MonoBehaviour
{
	protected Logging.Logger log = Logging.GetLogger(null);

	public void LogTo(string name)
	{
		log = Logging.GetLogger(name);
	}
}
