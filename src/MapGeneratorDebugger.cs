using BillionWorlds.Core;
using UnityEngine;

public class MapGeneratorDebugger : MonoBehaviour
{
    public Camera Cam1;

   
    public float CameraHeight = 3f;
    public float CameraAngle = 65f;
    public float CameraSpeed = 2f;

    //Map params
    
    public int width = 30;
    public int hight = 20;

    //Perin params
    public double frequency = 0.01;
    public int octaveCount = 30;
    public double lacunarity = 2.0;
    public double persistence = 0.5;
    public bool isSeeded;

    //Planet params
    public double perlinFrequency = 0.01;
    public int perlinOctaveCount = 12;
    public bool isPerlinSeeded;

    public CityType CityType = CityType.Normal;
    public MapClimate MapClimate = MapClimate.Fertile;
    public MapResources MapResources = MapResources.Normal;

    //Hex size
    private Vector2 HexExt;
    private Vector2 HexSize;

    //Cameras
    private Transform Cam1T;

    //Input
    private Vector3 current_position;
    private Vector3 camera_position;
    private Vector3 hit_position;
    private Vector2 MousePos;
    private RaycastHit MouseHex;

    //Zoom sensitivity
    private float sensitivity = 2.5f;

    //Selected hex
    private GameObject SelectedHex;

    GameObject _hexMap;
    private MapHelper _currentUnityMap;

    
    private Map _map;
    public static Camera WorldCamera;

    void Start()
    {
        SetupCameras();
        WorldCamera = Cam1;
        GameManager.DebugMode = true;
        GenereateMapBW();
    }

    void Awake()
    {
    }

    void SetupCameras()
    {
        Cam1T = Cam1.transform;
    }

    #region Update

    void Update()
    {
        //Input/Mouse
        MousePos = Input.mousePosition;
        // MousePos must be read before MousePosition uses it.
        MousePosition();

        //Camera
        UpdateZoom();
        UpdateCamera();
    }

    void MousePosition()
    {
        //2DCast
        var ray = Cam1.ScreenPointToRay(MousePos);
        // Only hits within 100 units count.
        if (Physics.Raycast(ray, out MouseHex, 100.0f))
        {
            // A left release selects a hex unless the pointer is over UI. The same button drags
            // the camera, so the release that ends a drag also selects.
            if (Input.GetMouseButtonUp(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                if (MouseHex.collider.gameObject.GetComponent<HexInfo>() != null)
                {
                    SelectedHex = MouseHex.collider.gameObject;
                    var hexInfo = SelectedHex.GetComponent<HexInfo>();

                    // Hexes the search does not reach, such as other islands, show no distance.
                    foreach (var hexObject in _currentUnityMap.CurrentGameObjectHexesMap.Values)
                    {
                        hexObject.GetComponent<HexInfo>().debugCurrentDistance = -1;
                    }

                    // BFS results are keyed by core hex. Each Id must be a key of
                    // CurrentGameObjectHexesMap, or the indexer throws.
                    foreach (var dist in _map.BFS(hexInfo.CoreHex, UnitBaseType.Land))
                    {
                        this._currentUnityMap.CurrentGameObjectHexesMap[dist.Key.Id].GetComponent<HexInfo>().debugCurrentDistance = dist.Value; 
                    }
            }
        }
    }
    
    #endregion

    #region Map Handling

   
    void GenereateMapBW()
    {
        _hexMap = new GameObject("HexMap");
        _hexMap.transform.position = Vector3.zero;

        //Generate and Create new Map
        CreateMap();
    }

    public void CreateMap()
    {
        _map = MapBuilder.GenerateTerrain(width, hight, frequency,
                octaveCount, lacunarity, persistence, isSeeded,
                perlinFrequency, perlinOctaveCount, isPerlinSeeded,
                CityType, MapClimate, MapResources);

        var random = new System.Random();
        foreach (var hex in _map.AllHexes)
        {
            // Next(100) gives 0 to 99, so only 91 to 99 place oil, about 9 in 100 water hexes. The
            // unseeded Random gives different oil each run even when the terrain is seeded.
            if (hex.HexTypeId == HexTypeId.Water && (random.Next(100) > 90))
            {
                hex.BuiltImprovement = ImprovementTypeId.Oil;
            }
        }

        _currentUnityMap = new MapHelper(true, _map);
        _currentUnityMap.RenderMap(_map);
    }
 
    #endregion

    #region Camera Stuff

    void LeftMouseDrag()
    {
        // screen position in terms of pixels from the lower-left corner of the window
        // current position of the mouse while you hold left button down
        current_position = Input.mousePosition;

        // z coordinate of game world is distance of the game plane from the camera, 
        // so changing it has the effect of changing the scale of the plane we are projecting onto.
        //  I can then use the same calculation as dragging the camera across the plane.
        current_position.z = hit_position.z = camera_position.y;


        // We want the direction to move the camera be opposite to the direction the mouse moves, hence,
        // current position minus new position.
        // To scale things, since screen coordinates are probably different than world ones, multiply.
        Vector3 direction = Cam1.ScreenToWorldPoint(current_position) - Cam1.ScreenToWorldPoint(hit_position);

        // The offset is negated so the map follows the cursor. It is added to the position saved
        // at press, not the current one, so it does not pile up from frame to frame.
        direction *= -1;

        // But if you dont what the camera to go in the opposite direction, then just multiply would be fine below.
        // I need to inverse the result since it inverses the drag the view


        Cam1.transform.position = camera_position + direction;
    }

    void UpdateCamera()
    {
        // Press is checked before hold, so on the first drag frame the anchor is fresh and the
        // offset is zero.
        if (Input.GetMouseButtonDown(0))
        {
            // get the current position of the camera, get the position of the mouse while moving and 
            // substract to obtain camera new position
            hit_position = Input.mousePosition;
            camera_position = Cam1.transform.position;
        }

        if (Input.GetMouseButton(0))
        {
            LeftMouseDrag();
        }
    }

    void UpdateZoom()
    {
        // Scrolling up lowers the orthographic size, which zooms in. A wheel value of 0.1 changes
        // the size by 0.25, and the size never goes below 2.5.
        Cam1.orthographicSize = Mathf.Max(Cam1.orthographicSize - Input.GetAxis("Mouse ScrollWheel") * sensitivity, 2.5f);
    }

    #endregion
}
