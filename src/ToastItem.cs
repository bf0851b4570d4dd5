using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Mutable holder; Message starts null and Seconds zero until assigned.
/// </summary>
internal class ToastItem 
{
	public string Message;
	public float Seconds;
}
