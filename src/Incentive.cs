/*
 * Holds a reward: a collected flag, a list of resources, and creation, target and expiry times,
 * all settable without checks. Refresh and Clear do nothing here and exist to be overridden.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	public class Incentive
	{
		private bool _collected;
		public bool Collected { get { return _collected; } set { _collected = value; } }

		private List<Resource> _reward;
		public List<Resource> Reward { get { return _reward; } set { _reward = value; } }

		private DateTime _creationTime;
		public DateTime CreationTime { get { return _creationTime; } set { _creationTime = value; } }

		private DateTime _targetTime;
		public DateTime TargetTime { get { return _targetTime; } set { _targetTime = value; } }

		private DateTime _expireTime;
		public DateTime ExpireTime { get { return _expireTime; } set { _expireTime = value; } }

		public virtual void Refresh() {}
		public virtual void Clear() {}
	}
}
