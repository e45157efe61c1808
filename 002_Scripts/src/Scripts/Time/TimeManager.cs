/*
 * Owns controllers indexed by group number and creates each one on first request. Each Update
 * clears every processed flag, then processes the controllers from the highest index down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : AutoSingletonBehaviour<TimeManager>
{
	private TimeController defaultController;

	private List<TimeController> controllers = new List<TimeController>();

	public TimeController DefaultController
	{
		get { return defaultController ?? (defaultController = GetController(TimeGroup.Master)); }
	}

	public TimeController GetController(int i)
	{
		// Pads the list with nulls up to the index, so requesting index 2 first leaves slots 0 and
		// 1 empty.
		while (controllers.Count <= i)
			controllers.Add(null);
		TimeController ret = controllers[i];
		if (ret == null)
			controllers[i] = ret = new TimeController();
		return ret;
	}

	public void Update()
	{
		for (int i = controllers.Count - 1; i >= 0; --i)
		{
			if (controllers[i] == null) continue;
			controllers[i].processed = false;
		}
		for (int i = controllers.Count - 1; i >= 0; --i)
		{
			if (controllers[i] == null || controllers[i].processed) continue;
			controllers[i].Process();
		}
	}
}
