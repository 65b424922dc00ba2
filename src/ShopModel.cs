using UnityEngine;
using Zenmetor.Plugins.AChartEngine;

/// <summary>
/// An empty MonoBehaviour with no fields or methods of its own.
/// </summary>
public class ShopModel : MonoBehaviour
{

}
