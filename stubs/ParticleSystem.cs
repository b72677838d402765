// Stand-in for the Unity engine's particle system (UnityEngine.ParticleSystem and its enums): it
// holds the settings of the modules that the looks read and write; nothing is simulated or drawn.
// As in the engine, a module is a view onto its system, so `var e = ps.emission;
// e.rateOverTimeMultiplier *= 2;` changes ps.
namespace UnityEngine
{
  public enum ParticleSystemShapeType { Sphere, Box, Cone, ConeVolume, MeshRenderer }

  public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }

  public enum ParticleSystemSimulationSpace { Local, World }

  public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

  public sealed class ParticleSystem : Component
  {
    private MinMaxCurve m_startLifetime = 5, m_startSpeed = 5;
    private ParticleSystemSimulationSpace m_simulationSpace;
    private float m_rate = 10;
    private Burst[] m_bursts = new Burst[0];
    private ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
    private MeshRenderer m_meshRenderer;
    private Mesh m_mesh;
    private ParticleSystemMeshShapeType m_meshShapeType;
    private bool m_useMeshColors = true;
    private Vector3 m_shapePosition, m_shapeRotation, m_shapeScale = Vector3.one;
    private bool m_velocityEnabled;
    private MinMaxCurve m_velocityZ, m_radial;

    public MainModule main => new MainModule(this);
    public EmissionModule emission => new EmissionModule(this);
    public ShapeModule shape => new ShapeModule(this);
    public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

    internal override Component CopyTo(GameObject owner)
    {
      var copy = (ParticleSystem)base.CopyTo(owner);
      copy.m_bursts = (Burst[])m_bursts.Clone();
      return copy;
    }

    public struct MainModule
    {
      private readonly ParticleSystem m_system;

      internal MainModule(ParticleSystem system) { m_system = system; }

      public MinMaxCurve startLifetime { get => m_system.m_startLifetime; set => m_system.m_startLifetime = value; }
      public MinMaxCurve startSpeed { get => m_system.m_startSpeed; set => m_system.m_startSpeed = value; }
      public ParticleSystemSimulationSpace simulationSpace
      {
        get => m_system.m_simulationSpace;
        set => m_system.m_simulationSpace = value;
      }
    }

    public struct EmissionModule
    {
      private readonly ParticleSystem m_system;

      internal EmissionModule(ParticleSystem system) { m_system = system; }

      public float rateOverTimeMultiplier { get => m_system.m_rate; set => m_system.m_rate = value; }

      public int burstCount
      {
        get => m_system.m_bursts.Length;
        set => System.Array.Resize(ref m_system.m_bursts, value);
      }

      public Burst GetBurst(int index) => m_system.m_bursts[index];
      public void SetBurst(int index, Burst burst) => m_system.m_bursts[index] = burst;
    }

    public struct ShapeModule
    {
      private readonly ParticleSystem m_system;

      internal ShapeModule(ParticleSystem system) { m_system = system; }

      public ParticleSystemShapeType shapeType { get => m_system.m_shapeType; set => m_system.m_shapeType = value; }
      public MeshRenderer meshRenderer { get => m_system.m_meshRenderer; set => m_system.m_meshRenderer = value; }
      public Mesh mesh { get => m_system.m_mesh; set => m_system.m_mesh = value; }
      public ParticleSystemMeshShapeType meshShapeType
      {
        get => m_system.m_meshShapeType;
        set => m_system.m_meshShapeType = value;
      }
      public bool useMeshColors { get => m_system.m_useMeshColors; set => m_system.m_useMeshColors = value; }
      public Vector3 position { get => m_system.m_shapePosition; set => m_system.m_shapePosition = value; }
      // Euler angles in degrees
      public Vector3 rotation { get => m_system.m_shapeRotation; set => m_system.m_shapeRotation = value; }
      public Vector3 scale { get => m_system.m_shapeScale; set => m_system.m_shapeScale = value; }
    }

    public struct VelocityOverLifetimeModule
    {
      private readonly ParticleSystem m_system;

      internal VelocityOverLifetimeModule(ParticleSystem system) { m_system = system; }

      public bool enabled { get => m_system.m_velocityEnabled; set => m_system.m_velocityEnabled = value; }
      public MinMaxCurve z { get => m_system.m_velocityZ; set => m_system.m_velocityZ = value; }
      public MinMaxCurve radial { get => m_system.m_radial; set => m_system.m_radial = value; }
    }

    // One value, two values to pick between, or a curve scaled by curveMultiplier.
    public struct MinMaxCurve
    {
      public ParticleSystemCurveMode mode;
      /// <summary>
      /// In this stub, constant and constantMax are separate fields, so setting one leaves the
      /// other as it was. In Unity, constant reads and writes the same value as constantMax.
      /// </summary>
      public float constant, constantMin, constantMax, curveMultiplier;

      public MinMaxCurve(float constant) : this() { this.constant = constant; }

      public MinMaxCurve(float min, float max) : this()
      {
        mode = ParticleSystemCurveMode.TwoConstants;
        constantMin = min;
        constantMax = max;
      }

      public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct Burst
    {
      public float time, probability;
      public short count;

      public Burst(float time, short count)
      {
        this.time = time;
        this.count = count;
        probability = 1;
      }
    }
  }
}
