/*
 * Runs a LiquidWindow as the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LiquidVideo
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new LiquidWindow());
		}
	}
}
