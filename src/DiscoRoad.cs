/*
 * Lights up grid cells of the road under each vehicle and draws them as one dynamic mesh. Each
 * frame Update maps every active vehicle's footprint in track space to cells. TouchedSquare either
 * takes a pooled DiscoSquare and builds its quad or refreshes an existing one. UpdateSquares then
 * returns expired squares to the pool and rebuilds the mesh from the rest. The material gets game
 * time and duration through a property block.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// State of one lit cell: column X across the track, row Y along it, a color, the last touch time
/// and a four-vertex quad.
/// </summary>
public class DiscoSquare
{
    private int _x;
    private int _y;
    private Color _color;
    private float _startTime;
    private List<Vector3> _vertices = new List<Vector3>();
    private List<int> _indices = new List<int>();
    private List<Vector2> _uvs = new List<Vector2>();

    public DiscoSquare()
    {
        // UVs and indices never change, so they are set once and survive pooling; only vertices
        // are rebuilt. UV order matches vertex order: near-left, near-right, far-left, far-right.
        _uvs.Add(new Vector2(0f, 0f));
        _uvs.Add(new Vector2(1f, 0f));
        _uvs.Add(new Vector2(0f, 1f));
        _uvs.Add(new Vector2(1f, 1f));

        // Two triangles, 2-1-0 and 3-1-2, share the diagonal between vertices 1 and 2.
        _indices.Add(2);
        _indices.Add(1);
        _indices.Add(0);
        _indices.Add(3);
        _indices.Add(1);
        _indices.Add(2);
    }
    public int X { get { return _x; } }
    public int Y { get { return _y; } }
    public Color Color { get { return _color; } }
    public float StartTime { get { return _startTime; } }
    public List<Vector3> Vertices { get { return _vertices; } }
    public List<int> Indices { get { return _indices; } }
    public List<Vector2> Uvs { get { return _uvs; } }

    public float Alpha { get { return 1f; } }

    public void Init(int x, int y, Color color)
    {
        _x = x;
        _y = y;
        _color = color;
    }

    public void Touched()
    {
        _startTime = Time.time;
        // The alpha channel is overwritten with the touch time, so each vertex color carries when
        // the square was last touched.
        _color.a = _startTime;
    }
}

public class DiscoRoad : MonoBehaviour
{
    [SerializeField]
    private Material _material;
    [SerializeField]
    private float _width = 5f;
    [SerializeField]
    private float _length = 5f;
    [SerializeField]
    private float _duration = .5f;
    [SerializeField]
    private Gradient _colorGradient;
    [SerializeField]
    private Gradient _oncomingGradient;
    [SerializeField]
    private Vector2 _pressureScale = new Vector2(.25f, 1f);
    [SerializeField]
    private Vector2 _meshScale = new Vector2(.9f, .9f);
    /// <summary>
    /// _squareLookup maps SquarePosToHash keys to the squares currently in _discoSquares.Active.
    /// </summary>
    private Pool<DiscoSquare> _discoSquares = new Pool<DiscoSquare>(preventDuplicateReturn: true);
    private Dictionary<int, DiscoSquare> _squareLookup = new Dictionary<int, DiscoSquare>();
    private Belvivia.MeshUtility.MeshStuff _meshStuff = new Belvivia.MeshUtility.MeshStuff();
    private List<Color> _meshColors = new List<Color>();
    private Track _track;
    private Mesh _mesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _matPropBlock;

    #region Unity methods

    private void Start()
    {
        InitProperties();
    }

    /// <summary>
    /// Called from Update as well as Start, so any missing reference is filled again; a MeshFilter
    /// or MeshRenderer is added when the object has none.
    /// </summary>
    private void InitProperties()
    {
        if (_track == null)
        {
            _track = Track.Instance;
        }
        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.name = "DiscoRoad";
            _mesh.MarkDynamic();
        }
        if (_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
        }
        if (_meshFilter == null)
        {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        if (_meshFilter.mesh != _mesh)
        {
            _meshFilter.mesh = _mesh;
        }
        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }
        if (_meshRenderer == null)
        {
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        if (_meshRenderer.sharedMaterial != _material)
        {
            _meshRenderer.sharedMaterial = _material;
        }
        if (_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }
    }

    private void Update()
    {
        InitProperties();
        if (_track == null)
        {
            return;
        }

        List<VehiclePhysics> activePhysics = VehicleManager.Instance.ActivePhysics;

        for (int i = 0; i < activePhysics.Count; i++)
        {
            VehicleProxy vehicleProxy = VehicleManager.Instance.GetVehicleProxy(activePhysics[i]);
            if (vehicleProxy != null)
            {
                UpdateVehicle(activePhysics[i], vehicleProxy);
            }
        }

        // Runs after every vehicle has touched its cells, so squares lit this frame appear in this
        // frame's mesh.
        UpdateSquares(Time.deltaTime);

        _matPropBlock.SetFloat("_GameTime", Time.time);
        _matPropBlock.SetFloat("_Duration", _duration);

        _meshRenderer.SetPropertyBlock(_matPropBlock);
    }

    private void UpdateVehicle(VehiclePhysics vehiclePhysics, VehicleProxy vehicleProxy)
    {
        TrackPosition trackPosition = vehicleProxy.TrackPosition;
        Vector3 normal = _track.TrackToWorldForward(trackPosition, 0f);
        // Turns the footprint corners by the vehicle's heading relative to the track direction.
        Quaternion vehicleNoramRotation = Quaternion.FromToRotation(normal, vehiclePhysics.transform.forward);
        // track position relative gathering
        Vector3 extents = vehicleProxy.VehicleSetup.collisionBounds.extents;
        // With the default (.25, 1) the footprint uses a quarter of the bounds' half-width and all
        // of their half-length.
        extents.x *= _pressureScale.x;
        extents.z *= _pressureScale.y;

        Vector3 frontLeftRelativePos = new Vector3(-extents.x, 0f, -extents.z);
        Vector3 frontRightRelativePos = new Vector3(extents.x, 0f, -extents.z);
        Vector3 rearLeftRelativePos = new Vector3(-extents.x, 0f, extents.z);
        Vector3 rearRightRelativePos = new Vector3(extents.x, 0f, extents.z);

        frontLeftRelativePos = vehicleNoramRotation * frontLeftRelativePos;
        frontRightRelativePos = vehicleNoramRotation * frontRightRelativePos;
        rearLeftRelativePos = vehicleNoramRotation * rearLeftRelativePos;
        rearRightRelativePos = vehicleNoramRotation * rearRightRelativePos;

        // Rotated corner x and z values added to track offset and distance give the footprint's
        // bounding range in track space.
        float minWidthPos = trackPosition.offset + Mathf.Min(Mathf.Min(frontLeftRelativePos.x, frontRightRelativePos.x), Mathf.Min(rearLeftRelativePos.x, rearRightRelativePos.x));
        float maxWidthPos = trackPosition.offset + Mathf.Max(Mathf.Max(frontLeftRelativePos.x, frontRightRelativePos.x), Mathf.Max(rearLeftRelativePos.x, rearRightRelativePos.x));
        float minLengthPos = trackPosition.distance + Mathf.Min(Mathf.Min(frontLeftRelativePos.z, frontRightRelativePos.z), Mathf.Min(rearLeftRelativePos.z, rearRightRelativePos.z));
        float maxLengthPos = trackPosition.distance + Mathf.Max(Mathf.Max(frontLeftRelativePos.z, frontRightRelativePos.z), Mathf.Max(rearLeftRelativePos.z, rearRightRelativePos.z));



        // Convert into square index.
        int minWidthIndex = Mathf.FloorToInt(minWidthPos / _width);
        // Floor on the low edge and ceiling on the high edge widen the range to whole cells.
        // Example: offsets 2 to 4 with _width 5 give indices 0 and 1, so columns 0 and 1 are
        // visited.
        int maxWidthIndex = Mathf.CeilToInt(maxWidthPos / _width);
        int minLengthIndex = Mathf.FloorToInt(minLengthPos / _length);
        int maxLengthIndex = Mathf.CeilToInt(maxLengthPos / _length);
        for (int x = Mathf.Min(minWidthIndex, maxWidthIndex); x <= Mathf.Max(minWidthIndex, maxWidthIndex); x++)
        {
            for (int y = Mathf.Min(minLengthIndex, maxLengthIndex); y <= Mathf.Max(minLengthIndex, maxLengthIndex); y++)
            {
                TouchedSquare(x, y);
            }
        }
    }

    private void UpdateSquares(float timeDelta)
    {
        _meshStuff.Clear();
        _meshColors.Clear();

        // Walks from the end so that, if returning a square shrinks Active, entries not yet
        // visited keep their indices.
        for (int i = _discoSquares.Active.Count - 1; i >= 0; i--)
        {
            DiscoSquare square = _discoSquares.Active[i];
            // Example: touched at 10.0 with _duration .5, the square is drawn until Time.time
            // reaches 10.5, then unregistered and pooled.
            if (square.StartTime + _duration > Time.time)
            {
                AppendMeshForSquare(square);
            }
            else
            {
                int hash = SquarePosToHash(square.X, square.Y);
                _squareLookup.Remove(hash);
                _discoSquares.Return(square);
            }
        }

        _mesh.Clear();
        _meshStuff.CopyToMesh(_mesh);
        _mesh.SetColors(_meshColors);
        _mesh.RecalculateBounds();
        _mesh.Optimize();
    }

    #endregion

    #region Private methods

    private void AppendMeshForSquare(DiscoSquare square)
    {
        _meshStuff.Append(square.Vertices, square.Uvs, null, square.Indices);
        // Four colors per square keep _meshColors aligned one-to-one with the vertices just
        // appended.
        _meshColors.Add(square.Color); _meshColors.Add(square.Color); _meshColors.Add(square.Color); _meshColors.Add(square.Color);
    }

    private int SquarePosToHash(int x, int y)
    {
        // Row times 1000 plus column: cell (3, 12) gives 12003, cell (-2, 5) gives 4998.
        return y * 1000 + x;
    }

    private void TouchedSquare(int x, int y)
    {
        if (x == 0)
        {
            return;
        }

        DiscoSquare square = GetSquareByLocation(x, y);
        if (square == null)
        {
            square = _discoSquares.Take();
            // Negative columns sample _oncomingGradient, positive ones _colorGradient, at a random
            // point.
            Gradient colorGradient = x < 0 ? _oncomingGradient : _colorGradient;
            Color color = colorGradient.Evaluate(Random.value);
            square.Init(x, y, color);
            List<Vector3> vertices = square.Vertices;
            vertices.Clear();

            // The cell center is at distance _length * y and offset _width * x; vertices sit
            // localZPos before and after it. With _length 5 and _meshScale.y .9 that is 2.25 each
            // way, leaving a gap between rows.
            TrackPosition trackPos = new TrackPosition();
            trackPos.distance = _length * y;
            trackPos.offset = _width * x;
            float localZPos = _length * _meshScale.y * .5f;
            Vector3 vertexPos = _track.TrackToWorldPosition(trackPos, -localZPos);
            vertexPos = transform.InverseTransformPoint(vertexPos); // convert from world to local
            vertexPos.y = 0;
            // The direction from TrackToWorldNormal, scaled to half the scaled width (2.25 for
            // _width 5 and _meshScale.x .9), is subtracted and added to give the two side
            // vertices.
            Vector3 vertexEdgeOffset = _track.TrackToWorldNormal(trackPos, -localZPos);
            vertexEdgeOffset = transform.InverseTransformDirection(vertexEdgeOffset); // convert from world to local
            vertexEdgeOffset *= _width * _meshScale.x * .5f;
            vertices.Add(vertexPos - vertexEdgeOffset);
            vertices.Add(vertexPos + vertexEdgeOffset);

            vertexPos = _track.TrackToWorldPosition(trackPos, localZPos);
            vertexPos = transform.InverseTransformPoint(vertexPos); // convert from world to local
            vertexPos.y = 0;
            vertexEdgeOffset = _track.TrackToWorldNormal(trackPos, localZPos);
            vertexEdgeOffset = transform.InverseTransformDirection(vertexEdgeOffset); // convert from world to local
            vertexEdgeOffset *= _width * _meshScale.x * .5f;
            vertices.Add(vertexPos - vertexEdgeOffset);
            vertices.Add(vertexPos + vertexEdgeOffset);

            int hash = SquarePosToHash(x, y);
            // Once registered, later touches of this cell find this square instead of taking
            // another.
            _squareLookup[hash] = square;
        }
        square.Touched();
    }

    private DiscoSquare GetSquareByLocation(int x, int y)
    {
        int hash = SquarePosToHash(x, y);
        DiscoSquare square = null;
        _squareLookup.TryGetValue(hash, out square);
        return square;
    }

    #endregion
}
