using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Holds a COM object and releases it on Dispose
	/// </summary>
	public class ComAutoPtr<T> : IDisposable where T : class
	{
		public ComAutoPtr(T pointer)
		{
			Pointer = pointer;
		}

		public T Pointer { get; private set; }

		public void Dispose()
		{
			if (Pointer != null && Marshal.IsComObject(Pointer))
			{
				Marshal.ReleaseComObject(Pointer);
			}
			Pointer = null;
		}
	}
}
