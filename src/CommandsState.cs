/*
 * Caches the latest enable, check, button and plug-in state reported for each command, button or
 * module, and raises the matching event whenever a new state is set. Each public setter stores its
 * event args in one of four hashtables under a key, then fires the event with the same values.
 * Adding a handler first replays every cached state of that kind to it, so a late subscriber still
 * receives the current state. The parameterless AdjustState replays all four caches to the current
 * subscribers, and Reset empties the caches without raising any event.
 */
using System;
using System.Collections;
using BelneVel.KRCModel.Commands;

namespace BelneVel.HMI
{
	internal  class CommandsState
	{
		/// <summary>
		/// Delegate for EnableCommand events.
		/// </summary>		
		public delegate void EnableCommandEventHandler(string strModul, short nProcID, bool bEnable);		
		/// <summary>
		/// Delegate for CheckCommand events.
		/// </summary>		
		public delegate void CheckCommandEventHandler(string strModul, short nProcID, bool bCheck);
		/// <summary>
		/// Delegate for Button events.
		/// </summary>		
		public delegate void EnableButtonEventHandler(string strButton, bool bEnable);    
		/// <summary>
		/// Delegate for Plug-In events.
		/// </summary>		
		public delegate void EnablePlugInEventHandler(string strModul, bool bEnable);

		#region events
		/// <summary>
		/// Backing field for the public event; the custom add accessor wraps it so that subscribing
		/// can trigger a replay.
		/// </summary>
		private event EnableCommandEventHandler enableCommandEvent;
		public event EnableCommandEventHandler EnableCommandEvent
		{
			add 
			{
				// Replays the cached states to the new handler alone before it joins the
				// invocation list, so existing subscribers are not notified twice.
				AdjustState (value);
				enableCommandEvent += value;
			}
			remove {enableCommandEvent -=value;}
		}

		private event CheckCommandEventHandler checkCommandEvent;
		public event CheckCommandEventHandler CheckCommandEvent
		{
			add 
			{
				AdjustState(value);
				checkCommandEvent += value;
			}
			remove {checkCommandEvent -= value;}
		}

		private event EnablePlugInEventHandler enablePlugInEvent;
		public event EnablePlugInEventHandler EnablePlugInEvent
		{
			add 
			{
				AdjustState(value);
				enablePlugInEvent += value;
			}
			remove {enablePlugInEvent -= value;}
		}
    
		private event EnableButtonEventHandler enableButtonEvent;
		public event EnableButtonEventHandler EnableButtonEvent
		{
			add 
			{
				AdjustState(value);
				enableButtonEvent += value;
			}
			remove {enableButtonEvent -=value;}
		}
		#endregion

		#region protected data members
		/// <summary>
		/// Each table maps a key from GetKey to the last event args stored for it; a repeated key
		/// overwrites the earlier entry, so only the newest state per key is kept.
		/// </summary>
		private Hashtable checkCommandStates	= new Hashtable();
		private Hashtable enableCommandStates	= new Hashtable();
		private Hashtable enableButtonStates	= new Hashtable();
		private Hashtable enablePlugInStates	= new Hashtable();
		#endregion

		#region business logic
		public CommandsState()
		{
		}
		
		/// <summary>
		/// Clears only the caches: subscribers keep their handlers, are not told, and later
		/// subscribers get nothing replayed until new states arrive.
		/// </summary>
		public void Reset()
		{
			checkCommandStates.Clear();
			enableCommandStates.Clear();
			enableButtonStates.Clear();
			enablePlugInStates.Clear();
		}

		/// <summary>
		/// Replays to the whole invocation list of each event, in the order plug-in, check, button,
		/// command; an event with no subscribers is skipped.
		/// </summary>
		public void AdjustState()
		{
			AdjustState (enablePlugInEvent);
			AdjustState (checkCommandEvent);
			AdjustState (enableButtonEvent);
			AdjustState (enableCommandEvent);
		}
    
		public void EnableCommand(EnableModulProcEventArgs ea)
		{
			// Stores before raising, so a handler that subscribes from inside the callback already
			// gets the new state replayed.
			enableCommandStates[GetKey(ea)] = ea;
			if (enableCommandEvent != null)
				enableCommandEvent(ea.ModuleName, ea.ProcID, ea.Enable);
		}

		public void EnableButton(EnableButtonEventArgs ea)
		{
			enableButtonStates[GetKey(ea)] = ea;
			if (enableButtonEvent != null)
				enableButtonEvent(ea.ButtonName, ea.Enable);
		}
    
		public void EnableModulAll(EnableModulProcEventArgs ea)
		{
			enablePlugInStates[GetKey(ea)] = ea;
			if (enablePlugInEvent != null)
				enablePlugInEvent(ea.ModuleName, ea.Enable);
		}

		public void CheckCommand(KRCModel.Commands.CheckModulProcEventArgs ea)
		{
			checkCommandStates[GetKey(ea)] = ea;
			if (checkCommandEvent != null)
				checkCommandEvent(ea.ModuleName, ea.ProcID, ea.Check);
		}
    
		/// <summary>
		/// For module "A" and ProcID 3 the key is "A#3"; enable and check states use the same
		/// format but live in separate tables, so they do not overwrite each other.
		/// </summary>
		private string GetKey(EnableModulProcEventArgs ea)
		{
			return ea.ModuleName + "#" + ea.ProcID.ToString();
		}

		private string GetKey(EnableButtonEventArgs ea)
		{
			return ea.ButtonName;
		}

		private string GetKey(CheckModulProcEventArgs ea)
		{
			return ea.ModuleName + "#" + ea.ProcID.ToString();
		}    

		private void AdjustState (EnableCommandEventHandler del)
		{
			if (del != null)
			{
				// Hashtable enumeration does not follow insertion order, so replayed states may
				// reach the handler in any order.
				foreach (Object o in enableCommandStates.Values)
				{
					EnableModulProcEventArgs ea = (EnableModulProcEventArgs)o;
					del (ea.ModuleName, ea.ProcID, ea.Enable);
				}
			}
		}
		
		private void AdjustState (CheckCommandEventHandler del)
		{
			if (del != null)
			{
				foreach (Object o in checkCommandStates.Values)
				{
					CheckModulProcEventArgs ea = (CheckModulProcEventArgs)o;
					del (ea.ModuleName, ea.ProcID, ea.Check);
				}
			}
		}
		
		private void AdjustState (EnablePlugInEventHandler del)
		{
			if (del != null)
			{
				foreach (Object o in enablePlugInStates.Values)
				{
					EnableModulProcEventArgs ea = (EnableModulProcEventArgs)o;
					del (ea.ModuleName, ea.Enable);
				}
			}
		}

		private void AdjustState (EnableButtonEventHandler del)
		{
			if (del != null)
			{
				foreach (Object o in enableButtonStates.Values)
				{
					EnableButtonEventArgs ea = (EnableButtonEventArgs)o;
					del (ea.ButtonName, ea.Enable);
				}
			}
		}
		#endregion
	}
}
