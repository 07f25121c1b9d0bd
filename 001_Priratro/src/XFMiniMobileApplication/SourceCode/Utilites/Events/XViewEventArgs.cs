/*
 * Event arguments that carry an event name plus, depending on the constructor, an index, an index
 * with a description, or an object; readonly fields a constructor doesn't set stay 0 or null.
 */
using System;

namespace XFMiniMobileApplication.SourceCode.Utilites.Events
{
	public class XViewEventArgs : EventArgs
	{
		public readonly string EventName;
		public readonly int EventIndex;
		public readonly string EventDesc;
		public readonly object CastObject;

		public XViewEventArgs(string eventName, int eventIndex)
		{
			this.EventName = eventName;
			this.EventIndex = eventIndex;
		}

		public XViewEventArgs(string eventName, object castObject)
		{
			this.EventName = eventName;
			this.CastObject = castObject;
		}

        public XViewEventArgs(string eventName, int eventIndex, string desc)
        {
            this.EventName = eventName;
            this.EventIndex = eventIndex;
            this.EventDesc = desc;
        }
    }
}
