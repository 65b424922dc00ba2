/*
 * Constructing a save builds its controller and binds it to that save; controllers raise a flush
 * flag whenever they change the save's data.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class BaseSave<TBaseSave, TController> where TBaseSave : BaseSave<TBaseSave, TController>, new() where TController : BaseSave<TBaseSave, TController>.BaseController, new()
{
	public BaseSave()
    {
        controller = new TController();
        controller.SetSave(this as TBaseSave);
    }

	[XmlIgnore]
    public TController controller
    {
        get;
        private set;
    }

	public abstract class BaseController
	{
		protected TBaseSave _save;

		public BaseController()
		{
			flush = false;
		}


		protected bool flush
		{
			private get;
			set;
		}
		public bool CheckFlush()
		{
			// Reads and clears the flag in one step: true once after a change, then false until
			// flush is set again.
			return flush && !(flush = false);
		}

		public void SetSave(TBaseSave save)
		{
			_save = save;
		}
	}
}
