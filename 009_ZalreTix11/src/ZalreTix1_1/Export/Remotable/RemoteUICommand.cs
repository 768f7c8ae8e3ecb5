/*
 * Remotable object with an unlimited lease whose StopUI only writes a line to this process's
 * console.
 */
using System;
using SEInterfaces;

namespace ZalreTix1_1.Export.Remotable
{
	public class RemoteUICommand : MarshalByRefObject, IRemoteUICommand
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void StopUI()
		{
			Console.WriteLine("Stoppppppppppppppppppppp ..................................");
		}
	}
}
