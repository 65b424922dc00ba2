/*
 * Feeds up to three occluder positions and a light-probe ambient colour to this object's own
 * material. AddOccluder registers each transform with its radius converted into local space. In
 * adaptive mode, Update moves this object below the occluders' average position, onto the nearest
 * obstacle. LateUpdate then writes each occluder's local position and radius to the shader.
 * Cleanup forgets all occluders until new ones are added.
 */
using UnityEngine;

public class OcclusionController : MonoBehaviour
{
    public const int MaxOccluders = 3;
    public const float ShadowAltitude = 0.05f;
    public const float ColorSamplingDistanceTreshold = 1.0f;

    private struct Occluder
    {
        public Transform transform;
        public float worldRadius;
        public float localRadius;

        public Occluder(Transform t, float wR, float lR)
        {
            transform = t;
            worldRadius = wR;
            localRadius = lR;
        }
    };

    private Occluder[] _occluders = null;
    private int _numOccluders = 0;

    private string[] _occluderName = new string[]{ "_Occluder1", "_Occluder2", "_Occluder3" };
    private string _ambientColorName = "_Ambient";

    private Material _material = null;
    private bool _adaptiveMode = false;
    private Transform _thisTransform = null;
    private MeshRenderer _thisMeshRenderer = null;
    private Vector3 _lastColorSamplingPos = Vector3.zero;

	void Awake () 
	{
        _thisTransform = transform;
        _thisMeshRenderer = GetComponent<MeshRenderer>();
        // Renderer.material gives this renderer its own material instance, so the vectors set
        // later affect only this object.
        _material = _thisMeshRenderer.material;
    }
	
	void Update () 
	{
        if (_adaptiveMode && _numOccluders > 0)
        {
            Vector3 averagePosition = Vector3.zero;
            for (int i = 0; i < _numOccluders; i++)
            {
                if (_occluders[i].transform)
                    averagePosition += _occluders[i].transform.position;
                else
                {
                    // A destroyed occluder removes the whole component. Returning here avoids
                    // using the missing transform this frame.
                    Destroy(this);
                    return;
                }
            }
            averagePosition *= 1.0f / _numOccluders;

            RaycastHit[] hits = Physics.RaycastAll(averagePosition, Vector3.down, 10, Const.MaskObstacles);
            float minDistance = 10.0f;
            foreach (RaycastHit hit in hits)
                if (hit.distance < minDistance)
                    minDistance = hit.distance;

            // Places the object ShadowAltitude above the closest hit. For example, an average at y
            // 2 with the nearest hit 1.5 below gives y 0.55, which is 0.05 above the surface at
            // 0.5. With no hit, minDistance stays 10 and the object goes 9.95 below the average.
            _thisTransform.position = averagePosition + Vector3.down * (minDistance - ShadowAltitude);
        }
    }
    
    void LateUpdate()
    {
        if (_occluders != null && _material != null)
        {
            for (int i = 0; i < _numOccluders; i++)
            {
                Vector4 pos = _thisTransform.worldToLocalMatrix.MultiplyPoint(_occluders[i].transform.position);
                // w carries the local radius, and z is raised to at least that radius. The vector
                // is then stored, by index, in _Occluder1, _Occluder2 or _Occluder3.
                pos.w = _occluders[i].localRadius;
                pos.z = pos.z < _occluders[i].localRadius ? _occluders[i].localRadius : pos.z;
                _material.SetVector(_occluderName[i], pos);
            }

            if (LightmapSettings.lightProbes)
            {
                // The ambient colour is re-sampled only after the object moves more than one unit.
                // The last sampling position starts at the origin, so nothing is sampled while the
                // object stays within one unit of it.
                if ((_lastColorSamplingPos - _thisTransform.position).magnitude > ColorSamplingDistanceTreshold)
                {
                    _lastColorSamplingPos = _thisTransform.position;
                    LightProbeSampler.InterpolateSH(_thisTransform.position, _thisMeshRenderer);
                    _material.SetColor(_ambientColorName, LightProbeSampler.ShadeSH(Vector3.down));
                }
            }
        }
    }

    public void SetAdaptiveMode(bool flag)
    {
        _adaptiveMode = flag;
    }

    public void Cleanup()
    {
        _occluders = null;
        _numOccluders = 0;
    }

    public void AddOccluder(Transform transform, float radius)
    {
        if (_occluders == null)
            _occluders = new Occluder[MaxOccluders];

        if (_numOccluders < MaxOccluders)
        {
            // Converts the world radius into this object's local scale; for example, radius 1
            // under a uniform scale of 2 gives 0.5. Occluders past the third are ignored.
            float localRadius = _thisTransform.worldToLocalMatrix.MultiplyVector(new Vector3(radius, 0, 0)).magnitude;
            _occluders[_numOccluders] = new Occluder(transform, radius, localRadius);
            _numOccluders++;
        }
    }
}
