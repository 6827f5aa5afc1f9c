using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;
using Soccer;
using Soccer.Ball;

[RequireComponent(typeof(MeshFilter))]
public class GoalNetPhysics : MonoBehaviour
{
  public BallPhysics[] balls;

  public float gravity = -12.0f;
  public float strength = 100.0f;
  public float damping = 0.2f;
  public float drag = 0.2f;
  public float cellSize = 0.2f;

  /// <summary>
  /// x0 is the current and x1 the previous position, so x0 - x1 is the last step's displacement.
  /// firstPos is the rest position, and dynamic false pins the particle.
  /// </summary>
  protected struct VerletParticle
  {
    public Vector3 x0;
    public Vector3 x1;
    public Vector3 firstPos;
    public Vector3 f;
    public bool dynamic;

    public VerletParticle(Vector3 x)
    {
      x0      = x;
      x1      = x;
      firstPos   = x;
      f       = Vector3.zero;
      dynamic = true;
    }
  }

  /// <summary>
  /// d is rest length, k stiffness, c damping.
  /// </summary>
  protected struct VerletConstraint
  {
    public int i0;
    public int i1;
    public float d;
    public float k;
    public float c;

    public VerletConstraint(int _i0, int _i1, float _d, float _k, float _c)
    {
      i0 = _i0;
      i1 = _i1;
      d  = _d;
      k  = _k;
      c  = _c;
    }
  }

  protected struct Tri
  {
    public int i0;
    public int i1;
    public int i2;
    /// <summary>
    /// Cell range the triangle is registered in. UpdateCellIndices needs it to remove the old
    /// entries.
    /// </summary>
    public int x0;
    public int y0;
    public int z0;
    public int x1;
    public int y1;
    public int z1;

    public Tri(GoalNetPhysics net, int index, int _i0, int _i1, int _i2)
    {
      i0 = _i0;
      i1 = _i1;
      i2 = _i2;

      Vector3 v0 = net.particles[i0].x0;
      Vector3 v1 = net.particles[i1].x0;
      Vector3 v2 = net.particles[i2].x0;

      Vector3 min;
      min.x = Mathf.Min(Mathf.Min(v0.x, v1.x), v2.x);
      min.y = Mathf.Min(Mathf.Min(v0.y, v1.y), v2.y);
      min.z = Mathf.Min(Mathf.Min(v0.z, v1.z), v2.z);

      Vector3 max;
      max.x = Mathf.Max(Mathf.Max(v0.x, v1.x), v2.x);
      max.y = Mathf.Max(Mathf.Max(v0.y, v1.y), v2.y);
      max.z = Mathf.Max(Mathf.Max(v0.z, v1.z), v2.z);

      net.GetCellIndices(min, max, out x0, out y0, out z0, out x1, out y1, out z1);

      for(int x = x0; x <= x1; x++)
      {
        for(int y = y0; y <= y1; y++)
        {
          for(int z = z0; z <= z1; z++)
          {
            // Flat index is x + width*y + width*height*z.
            int idx = net.cellsWidth * net.cellsHeight * z + net.cellsWidth * y + x;
            net.cells[idx].Add(index);
          }
        }
      }
    }

    /// <summary>
    /// Must be called on the array element (tris[i].UpdateCellIndices), not on a copy, or the
    /// stored range goes stale and later removals hit the wrong cells. Cells are only rewritten
    /// when the covered range changes.
    /// </summary>
    public void UpdateCellIndices(GoalNetPhysics net, int index)
    {
      Vector3 v0 = net.particles[i0].x0;
      Vector3 v1 = net.particles[i1].x0;
      Vector3 v2 = net.particles[i2].x0;

      Vector3 min;
      min.x = Mathf.Min(Mathf.Min(v0.x, v1.x), v2.x);
      min.y = Mathf.Min(Mathf.Min(v0.y, v1.y), v2.y);
      min.z = Mathf.Min(Mathf.Min(v0.z, v1.z), v2.z);

      Vector3 max;
      max.x = Mathf.Max(Mathf.Max(v0.x, v1.x), v2.x);
      max.y = Mathf.Max(Mathf.Max(v0.y, v1.y), v2.y);
      max.z = Mathf.Max(Mathf.Max(v0.z, v1.z), v2.z);

      int nx0 = 0, ny0 = 0, nz0 = 0, nx1 = 0, ny1 = 0, nz1 = 0;
      net.GetCellIndices(min, max, out nx0, out ny0, out nz0, out nx1, out ny1, out nz1);

      if(nx0 != x0 || ny0 != y0 || nz0 != z0 || nx1 != x1 || ny1 != y1 || nz1 != z1)
      {
        for(int x = x0; x <= x1; x++)
        {
          for(int y = y0; y <= y1; y++)
          {
            for(int z = z0; z <= z1; z++)
            {
              int idx = net.cellsWidth * net.cellsHeight * z + net.cellsWidth * y + x;
              net.cells[idx].Remove(index);
            }
          }
        }

        x0 = nx0; x1 = nx1;
        y0 = ny0; y1 = ny1;
        z0 = nz0; z1 = nz1;

        for(int x = x0; x <= x1; x++)
        {
          for(int y = y0; y <= y1; y++)
          {
            for(int z = z0; z <= z1; z++)
            {
              int idx = net.cellsWidth * net.cellsHeight * z + net.cellsWidth * y + x;
              net.cells[idx].Add(index);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Fixed inline list of up to 24 triangle indices, so the grid is one flat array with no per-cell
  /// allocation. Indices are stored as short, so triangle indices must stay below 32768.
  /// </summary>
  protected struct Cell
  {
    private short i0;
    private short i1;
    private short i2;
    private short i3;
    private short i4;
    private short i5;
    private short i6;
    private short i7;
    private short i8;
    private short i9;
    private short i10;
    private short i11;
    private short i12;
    private short i13;
    private short i14;
    private short i15;
    private short i16;
    private short i17;
    private short i18;
    private short i19;
    private short i20;
    private short i21;
    private short i22;
    private short i23;

    public int count;

    /// <summary>
    /// Duplicates are ignored, and once 24 entries are held, further triangles are silently dropped
    /// from this cell.
    /// </summary>
    public void Add(int index)
    {
      for(int i = 0; i < count; i++)
      {
        if(this[i] == index)
          return;
      }

      if(count >= 24)
        return;

      this[count++] = (short)index;
    }

    /// <summary>
    /// Order is not kept, because the last entry is moved into the removed slot. On an empty cell
    /// the loop never runs and count stays 0.
    /// </summary>
    public void Remove(int index)
    {
      int last = count - 1;
      short lastItem = this[last];

      for(int i = 0; i <= last; i++)
      {
        if(this[i] == index)
        {
          this[i] = lastItem;
          count = last;
          break;
        }
      }
    }

    public short this[int index]
    {
      get    
      {
        switch(index)
        {
          case 0: return i0;
          case 1: return i1;
          case 2: return i2;
          case 3: return i3;
          case 4: return i4;
          case 5: return i5;
          case 6: return i6;
          case 7: return i7;
          case 8: return i8;
          case 9: return i9;
          case 10: return i10;
          case 11: return i11;
          case 12: return i12;
          case 13: return i13;
          case 14: return i14;
          case 15: return i15;
          case 16: return i16;
          case 17: return i17;
          case 18: return i18;
          case 19: return i19;
          case 20: return i20;
          case 21: return i21;
          case 22: return i22;
          case 23: return i23;
          default: return 0;
        }
      }
      set
      {
        switch(index)
        {
          case 0: i0 = value; break;
          case 1: i1 = value; break;
          case 2: i2 = value; break;
          case 3: i3 = value; break;
          case 4: i4 = value; break;
          case 5: i5 = value; break;
          case 6: i6 = value; break;
          case 7: i7 = value; break;              
          case 8: i8 = value; break;
          case 9: i9 = value; break;
          case 10: i10 = value; break;
          case 11: i11 = value; break;
          case 12: i12 = value; break;
          case 13: i13 = value; break;
          case 14: i14 = value; break;
          case 15: i15 = value; break;
          case 16: i16 = value; break;
          case 17: i17 = value; break;
          case 18: i18 = value; break;
          case 19: i19 = value; break;
          case 20: i20 = value; break;
          case 21: i21 = value; break;
          case 22: i22 = value; break;
          case 23: i23 = value; break;
          default: break;
        }
      }
    }
  }

  protected struct Edge
  {
    public int i0;
    public int i1;
    /// <summary>
    /// t1 is -1 while only one triangle uses the edge.
    /// </summary>
    public int t0;
    public int t1;
    public float length;
  }

  public struct Hit
  {
    public Vector3 point;
    public Vector3 normal;
    public Vector3 initialNormal;
    public Vector3 relativeVelocity;
    public Vector3 j;
    public float distance;
    public int triangleIndex;
  }

  protected struct TriHit
  {
    public float ratio;
    public float depth;
    public float u;
    public float v;
    public float w;
    public Vector3 point;
    public Vector3 normal;
    public Vector3 initialNormal;
  }

  protected Mesh mesh;
  protected VerletParticle[] particles;
  protected VerletConstraint[] constraints;
  protected Bounds bounds;
  protected Vector3 boundsToIndices;
  protected int cellsWidth;
  protected int cellsHeight;
  protected int cellsLength;
  protected Cell[] cells;
  protected Tri[] tris;
  protected float lastUpdateCellsTime = 0;

  protected Transform goalCenter;

  protected float dt;
  protected float dt2;
  protected float oodt;
  protected float dDrag;
  protected float accumulator;

  private Vector3[] meshVertices;
  private int vtxParticlesOffset;

  public bool inited;

  private Coroutine initializeCoroutine;

  private int trisFoundCount;
  private short[] trisFound = new short[64];

  /// <summary>
  /// About 30, 50 and 60 steps per second. OnEnable picks one from the device performance mark.
  /// </summary>
  protected float[] timesteps = { 0.0333f, 0.02f, 0.01666f };
  
  /// <summary>
  /// Spread over frames, yielding every 10 vertices, triangles and edges. With extraParticles the
  /// first trisCount particles are triangle centroids and vertex particles follow, so mesh vertex v
  /// is always particle pOffset + v.
  /// </summary>
  protected IEnumerator Initialize(bool extraParticles)
  {
    mesh      = GetComponent<MeshFilter>().sharedMesh;
    bounds    = GetComponent<MeshRenderer>().bounds;
    Vector3 boundsSize = bounds.size;

    yield return null;

    cellsWidth  = Mathf.CeilToInt(boundsSize.x / cellSize);
    cellsHeight = Mathf.CeilToInt(boundsSize.y / cellSize);
    cellsLength = Mathf.CeilToInt(boundsSize.z / cellSize);
    cells       = new Cell[cellsWidth * cellsHeight * cellsLength];

    boundsToIndices = new Vector3(1.0f/cellSize, 1.0f/cellSize, 1.0f/cellSize);

    yield return null;

    Vector3[] vertices = mesh.vertices;

    yield return null;

    int[] triangles    = mesh.triangles;

    yield return null;

    int vtxCount  = vertices.Length;
    int trisCount = triangles.Length / 3;

    int pOffset = extraParticles ? trisCount : 0;

    particles = new VerletParticle[pOffset + vtxCount];
    tris      = new Tri[trisCount];

    for(int v = 0; v < vtxCount; v++)
    {
      // Vertices are baked into world space here. The transform is reset to identity at the end so
      // the mesh is not transformed twice.
      vertices[v] = transform.TransformPoint(vertices[v]);
      particles[pOffset + v] = new VerletParticle(vertices[v]);

      if(v % 10 == 0)
        yield return null;
    }

    Hash<Edge> edges = new Hash<Edge>();
    // Initial size only. AddConstraint doubles capacity when full, and the array is trimmed to c
    // afterwards.
    constraints = new VerletConstraint[trisCount * 2];
    int c = 0;

    for(int t = 0; t < trisCount; t++)
    {
      int i0 = triangles[t * 3];
      int i1 = triangles[t * 3 + 1];
      int i2 = triangles[t * 3 + 2];

      tris[t] = new Tri(this, t, pOffset + i0, pOffset + i1, pOffset + i2);

      AddEdge(edges, t, i0, i1, vertices);
      AddEdge(edges, t, i1, i2, vertices);
      AddEdge(edges, t, i2, i0, vertices);

      Vector3 centroid = vertices[i0] + vertices[i1] + vertices[i2];

      centroid /= 3.0f;

      if(extraParticles)
      {
        particles[t] = new VerletParticle(centroid);

        AddConstraint(new VerletConstraint(t, pOffset + i0, Vector3.Distance(centroid, vertices[i0]), strength, damping), ref c);
        AddConstraint(new VerletConstraint(t, pOffset + i1, Vector3.Distance(centroid, vertices[i1]), strength, damping), ref c);
        AddConstraint(new VerletConstraint(t, pOffset + i2, Vector3.Distance(centroid, vertices[i2]), strength, damping), ref c);
      }

      if(t % 10 == 0)
        yield return null;
    }

    int edgesCount = edges.Count;

    for(int e = 0; e < edgesCount; e++)
    {
      Edge edge = edges[e];

      // An edge used by only one triangle lies on the border of the net. Both its particles are
      // pinned and it gets no constraint.
      if(edge.t1 == -1)
      {
        var particle0 = particles[pOffset + edge.i0];
        if(particle0.dynamic)
        {
          particle0.dynamic = false;
          particles[pOffset + edge.i0] = particle0;
        }
        var particle1 = particles[pOffset + edge.i1];
        if(particle1.dynamic)
        {
          particle1.dynamic = false;
          particles[pOffset + edge.i1] = particle1;
        }
      }
      else
      {
        // Interior edge keeps its rest length from the imported mesh.
        AddConstraint(new VerletConstraint(pOffset + edge.i0, pOffset + edge.i1, edge.length, strength, damping), ref c);

        if(extraParticles)
        {
          float distance = Vector3.Distance(particles[edge.t0].x0, particles[edge.t1].x0);
          AddConstraint(new VerletConstraint(edge.t0, edge.t1, distance, strength, damping), ref c);
        }
      }

      if(e % 10 == 0)
        yield return null;
    }

    yield return null;

    System.Array.Resize(ref constraints, c);
    // Constraints are applied each step in this order, grouped by first particle.
    System.Array.Sort(constraints, (VerletConstraint a, VerletConstraint b)=>
    {
      if(a.i0 == b.i0)
        return a.i1.CompareTo(b.i1);
      return a.i0.CompareTo(b.i0);
    });

    yield return null;

    Vector2[] uvs = mesh.uv;

    // A new mesh is built so the imported shared mesh is not written to. UploadMeshData(false)
    // keeps the CPU copy so vertices can be reassigned every frame.
    mesh = new Mesh();
    mesh.subMeshCount = 1;
    mesh.vertices     = vertices;
    mesh.uv           = uvs;
    mesh.SetTriangles(triangles, 0);
    mesh.RecalculateNormals();

    mesh.MarkDynamic();
    mesh.UploadMeshData(false);

    GetComponent<MeshFilter>().sharedMesh = mesh;

    transform.position = Vector3.zero;
    transform.rotation = Quaternion.identity;

    meshVertices        = vertices;
    vtxParticlesOffset  = pOffset;

    inited = true;
    initializeCoroutine       = null;
  }

  /// <summary>
  /// Floor on the low corner and ceil on the high corner, then clamp, so the range can reach one
  /// cell past the box and anything outside the grid lands in border cells. With cellSize 0.2,
  /// offsets 0.45 and 0.61 give x0 = 2 and x1 = ceil(3.05) = 4.
  /// </summary>
  protected void GetCellIndices(Vector3 min, Vector3 max, out int x0, out int y0, out int z0, out int x1, out int y1, out int z1)
  {
    min -= bounds.min;
    min.Scale(boundsToIndices);

    int ix0 = Mathf.FloorToInt(min.x);
    int iy0 = Mathf.FloorToInt(min.y);
    int iz0 = Mathf.FloorToInt(min.z);
    
    x0 = Mathf.Clamp(ix0, 0, cellsWidth  - 1);
    y0 = Mathf.Clamp(iy0, 0, cellsHeight - 1);
    z0 = Mathf.Clamp(iz0, 0, cellsLength - 1);

    max -= bounds.min;
    max.Scale(boundsToIndices);

    int ix1 = Mathf.CeilToInt(max.x);
    int iy1 = Mathf.CeilToInt(max.y);
    int iz1 = Mathf.CeilToInt(max.z);
    
    x1 = Mathf.Clamp(ix1, 0, cellsWidth  - 1);
    y1 = Mathf.Clamp(iy1, 0, cellsHeight - 1);
    z1 = Mathf.Clamp(iz1, 0, cellsLength - 1);
  }

  protected void AddEdge(Hash<Edge> edges, int t, int i0, int i1, Vector3[] vertices)
  {
    bool found = false;
    Hash<Edge>.Iterator iter = new Hash<Edge>.Iterator();

    // The sum is the same for both directions of an edge, so (3,5) and (5,3) meet under key 8.
    // Other edges with the same sum, such as (2,6), are told apart by comparing endpoints.
    ulong key = (ulong)(i0 + i1);

    if(edges.GetFirst(key, ref iter))
    {
      do
      {
        Edge value = iter.GetValue();
        if((value.i0 == i0 && value.i1 == i1) || (value.i1 == i0 && value.i0 == i1))
        {
          found = true;
          break;
        }
      } while(edges.GetNext(ref iter));
    }

    if(found)
    {
      Edge value = iter.GetValue();
      value.t1 = t;
      iter.SetValue(value);
    }
    else
    {
      edges.Add(key, new Edge()
      {
        i0     = i0,
        i1     = i1,
        t0     = t,
        t1     = -1,
        length = Vector3.Distance(vertices[i0], vertices[i1])
      }); 
    }
  }

  protected void AddConstraint(VerletConstraint constraint, ref int count)
  {
    int maxCount = constraints.Length;
    if(count == maxCount)
      Array.Resize(ref constraints, maxCount << 1);

    constraints[count++] = constraint;
  }

  /// <summary>
  /// Position Verlet with unit mass: new x0 = x0 + (x0 - x1) * dDrag + f * dt². The force is reset
  /// to gravity after use, so forces added by ApplyConstraints act on the next call.
  /// </summary>
  protected void Integrate(float dt)
  {
    for(int i = 0, icount = particles.Length; i < icount; i++)
    {
      VerletParticle particle = particles[i];
      if(!particle.dynamic)
        continue;
      Vector3 tmp = particle.x1;
      particle.x1 = particle.x0;
      particle.x0 += (particle.x0 - tmp) * dDrag + particle.f * dt2;
      particle.f  = Vector3.up * gravity;
      particles[i] = particle;
    }
  }

  protected void ResolveCollisionWithBalls()
  {
    Hit hit;
    foreach (BallPhysics ball in balls)
    {
      if(ball.physicsEnabled && SphereCast(ball.transform.position, BallPhysics.BALL_RADIUS, Vector3.zero, dt, out hit))
      {
      }
    }
  }

  /// <summary>
  /// Spring force along the edge, k * (length - rest), plus damping against each particle's own
  /// velocity (x0 - x1) / dt scaled by c. Forces accumulate in f until Integrate consumes them.
  /// </summary>
  protected void ApplyConstraints(float dt)
  {
    for(int i = 0, icount = constraints.Length; i < icount; i++)
    {
      VerletConstraint constraint = constraints[i];

      VerletParticle p0 = particles[constraint.i0];
      VerletParticle p1 = particles[constraint.i1];

      Vector3 delta0 = p1.x0 - p0.x0;
      Vector3 delta1 = p0.x0 - p0.x1;
      Vector3 delta2 = p1.x0 - p1.x1;
      float deltaMag = delta0.magnitude;

      delta0         /= deltaMag;

      float f0 = (deltaMag - constraint.d) * constraint.k;

      p0.f += delta0 *  f0 - delta1 * (oodt * constraint.c);
      p1.f -= delta0 *  f0 + delta2 * (oodt * constraint.c);

      particles[constraint.i0] = p0;
      particles[constraint.i1] = p1;
    }
  }

  /// <summary>
  /// Sweeps a sphere from start to end against one triangle, with the plane normal turned to face
  /// against the motion. On a hit, ratio is the fraction of the sweep at first contact (0 if
  /// already overlapping). Depth is the overlap, radius - |signed distance|, so radius 0.11 at
  /// distance 0.05 gives 0.06.
  /// </summary>
  protected bool SphereTriIntersection(Vector3 start, Vector3 end, float radius, int i0, int i1, int i2, out TriHit hit)
  {
    hit = new TriHit();

    Vector3 vert0 = particles[i0].x0;
    Vector3 vert1 = particles[i1].x0;
    Vector3 vert2 = particles[i2].x0;

    Vector3 edge1 = vert1 - vert0;
    Vector3 edge2 = vert2 - vert0;
    Vector3 velocity = end - start;

    Vector3 cross = Vector3.Cross(edge1, edge2);

    bool behind = Vector3.Dot(velocity, cross) > 0.0f; 
    if(behind)
      cross = -cross;

    float oocrossMag = Mathf.Sqrt(Vector3.Dot(cross, cross));
    cross         *= 1.0f / oocrossMag;

    float distance = -Vector3.Dot(vert0, cross);

    float sdStart = Vector3.Dot(start, cross) + distance;

    if(sdStart < -radius)
      return false;
    
    float depth = -sdStart;

    float t = 0;   
    Vector3 point = start + cross * depth;

    //cross friendly
    if(sdStart > radius)
    {
      // Start is clear of the plane: find when the near side of the sphere touches it. Contact
      // after end means no hit.
      sdStart -= radius;
      t     = -sdStart / Vector3.Dot(cross, velocity);

      if(t > 1.0f)
        return false;

      point = start + velocity * t - cross * radius;
      depth = 0.0f;
    }
    else
    {
      //cross non friendly
      if(depth > 0.0f)
      {
        // Center starts behind the plane, so the normal is turned toward it and depth becomes
        // radius minus the distance.
        cross = -cross;
        depth = -depth;
      }

      depth = radius + depth;
    }

    Vector3 diff = point - vert0;

    float d00 = Vector3.Dot(edge1, edge1);
    float d01 = Vector3.Dot(edge1, edge2);
    float d11 = Vector3.Dot(edge2, edge2);
    float d20 = Vector3.Dot(diff, edge1);
    float d21 = Vector3.Dot(diff, edge2);

    float invDenom = d01 * d01 - d00 * d11;
    float denom = 1.0f / invDenom;

    float u = (d01 * d21 - d11 * d20) * denom;
    float v = (d01 * d20 - d00 * d21) * denom;
    float w = 1.0f - u - v;

    Vector3 initialNormal = cross;
    if(behind)
      initialNormal = -initialNormal;

    // Accepts points up to 0.01 outside the triangle in barycentric terms; negative weights are
    // then clamped to 0.
    if(u >= -0.01f && v >= -0.01f && w >= -0.01f)
    {
      hit.ratio  = t;
      hit.depth  = depth;
      hit.u      = Mathf.Max(0.0f, u);
      hit.v      = Mathf.Max(0.0f, v);
      hit.w      = Mathf.Max(0.0f, w);
      hit.point  = point;
      hit.normal = cross;
      hit.initialNormal = initialNormal;

      return true;
    }
    
    return false;
  }

  /// <summary>
  /// Balls get the back-reference before the net is built. SphereCast returns false until inited.
  /// </summary>
  private void Awake()
  {
    foreach (var ball in balls)
      ball.goalNet = this;
    initializeCoroutine = StartCoroutine(Initialize(false));
  }

  private void OnEnable()
  {
    if(!inited)
    {
      if(initializeCoroutine != null)
        StopCoroutine(initializeCoroutine);
      initializeCoroutine = StartCoroutine(Initialize(false));
    }

    goalCenter = Manager<Soccer.GameplayManager>.Get().goalCenter;

    int thierMark = Mathf.RoundToInt(Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() * 3.0f) - 1;
    SetTimestep(timesteps[Mathf.Clamp(thierMark, 0, timesteps.Length)]);
  }
  [HideInInspector]
  private float lastHitTime = -1;
  /// <summary>
  /// The net only simulates for 3 seconds after a ball hit. lastHitTime stays -1 until the first
  /// hit, so an untouched net does no work.
  /// </summary>
  void Update()
  {
    if(!inited)
      return;

    if(lastHitTime < 0.0f || lastHitTime > 0.0f && TimeManager.time - lastHitTime > 3.0f)
      return;

    float tdt = TimeManager.deltaTime;

    // Fixed steps of dt. The loop runs until the accumulator drops below zero and the overshoot is
    // carried into the next frame. With dt 0.02 and 0.05 accumulated, three steps run and -0.01
    // carries over.
    accumulator += tdt;
    if(accumulator < 0.0f)
      return;

    while(accumulator > 0.0f)
    {
      ApplyConstraints(dt);
      Integrate(dt);
      accumulator -= dt;

      // Vertices are copied to the mesh once, after the last step of the frame.
      if(accumulator < 0.0f)
      {
        for(int i = 0, icount = meshVertices.Length; i < icount; i++)
          meshVertices[i] = particles[vtxParticlesOffset + i].x0;
        mesh.vertices = meshVertices;
      }
    }
  }

  /// <summary>
  /// dDrag is the share of velocity kept per step; drag 0.2 and dt 0.02 give 0.8^0.02 ≈ 0.9955.
  /// </summary>
  public void SetTimestep(float timestamp)
  {
    dt    = timestamp;
    oodt  = 1.0f/timestamp;
    dt2   = dt * dt;
    dDrag = Mathf.Pow(1.0f - drag, dt);
  }

  private void OnDrawGizmos()
  {
    Gizmos.color = Color.yellow;
    Gizmos.DrawSphere(finalPosOne, .2f);
    Gizmos.DrawSphere(finalPosTwo, .2f);
    Gizmos.DrawSphere(finalPosThree, .2f);
  }
  Plane lastSideCheckPlane;
  private Vector3 lastColVertOne;
  private Vector3 lastColVertTwo;
  private Vector3 lastColVertThree;
  private Vector3 finalPosOne;
  private Vector3 finalPosTwo;
  private Vector3 finalPosThree;
  public bool IsOnPositiveSide(int triangleIndex, Vector3 position)
  {
    Tri tri = tris[triangleIndex];

    lastColVertOne   = transform.TransformPoint(particles[tri.i0].x0);
    lastColVertTwo   = transform.TransformPoint(particles[tri.i1].x0);
    lastColVertThree = transform.TransformPoint(particles[tri.i2].x0);

    lastSideCheckPlane = new Plane(lastColVertOne, lastColVertTwo, lastColVertThree);

    return lastSideCheckPlane.GetSide(position);
  }
  /// <summary>
  /// The normal comes from the rest pose (firstPos). A test plane sits halfway between the rest and
  /// current positions, pushed two ball radii away from the side the ball first touched. If the
  /// ball is no longer on that side, it is moved to the closest point on the current triangle, one
  /// radius out on its original side. displaceToCorrectPosMag receives the correction, or zero.
  /// </summary>
  public Vector3 FixPenetrationError(int triangleIndex, Vector3 position, bool firstCollWasPositiveSide)
  {
    Tri tri = tris[triangleIndex];

    Vector3 colVertOne   = transform.TransformPoint(particles[tri.i0].firstPos);
    Vector3 colVertTwo   = transform.TransformPoint(particles[tri.i1].firstPos);
    Vector3 colVertThree = transform.TransformPoint(particles[tri.i2].firstPos);

    lastColVertOne   = transform.TransformPoint(particles[tri.i0].x0);
    lastColVertTwo   = transform.TransformPoint(particles[tri.i1].x0);
    lastColVertThree = transform.TransformPoint(particles[tri.i2].x0);

    Vector3 normal = Vector3.Cross((colVertTwo - colVertOne), (colVertThree - colVertOne)).normalized;

    finalPosOne   = Vector3.Lerp(lastColVertOne,   colVertOne,   0.5f) + normal * BallPhysics.BALL_RADIUS * (firstCollWasPositiveSide ? -2 : 2);
    finalPosTwo   = Vector3.Lerp(lastColVertTwo,   colVertTwo,   0.5f) + normal * BallPhysics.BALL_RADIUS * (firstCollWasPositiveSide ? -2 : 2);
    finalPosThree = Vector3.Lerp(lastColVertThree, colVertThree, 0.5f) + normal * BallPhysics.BALL_RADIUS * (firstCollWasPositiveSide ? -2 : 2);

    lastSideCheckPlane = new Plane(finalPosOne, finalPosTwo, finalPosThree);

    bool isOnSameSide = lastSideCheckPlane.GetSide(position);

    if (firstCollWasPositiveSide != isOnSameSide || (firstCollWasPositiveSide != true && (position.z < -23 || Mathf.Abs(position.x) > 4.16f)))
    {
      Vector3 closestPoint = closesPointOnTriangle(new Vector3[] { lastColVertOne, lastColVertTwo, lastColVertThree }, position) +
                        normal * BallPhysics.BALL_RADIUS * (firstCollWasPositiveSide ? 1 : -1);
      displaceToCorrectPosMag = closestPoint - position;
      return closestPoint;
    }

    displaceToCorrectPosMag = Vector3.zero;
    return position;
  }
  public Vector3 displaceToCorrectPosMag = new Vector3();

  /// <summary>
  /// Sweeps the ball from prevPos over velocity * ballTimestep against the net, pushes the touched
  /// particles, and reports the hit where the ball approaches fastest. Returns false before
  /// initialization or once the end position is past goalCenter on z.
  /// </summary>
  public bool SphereCast(Vector3 prevPos, float radius, Vector3 velocity, float ballTimestep, out Hit hit)
  {
    hit = new Hit();

    if(!inited)
      return false;

    Vector3 disp = velocity * ballTimestep;
    Vector3 pos  = prevPos + disp;

    if (goalCenter != null)
    {
      if (pos.z > goalCenter.position.z)
      {
        return false;
      }
    }

    // Triangle cells are refreshed at most once per dt, since particles move between calls.
    if(Time.time - lastUpdateCellsTime > dt)
    {
      for(int i = 0, icount = tris.Length; i < icount; i++)
        tris[i].UpdateCellIndices(this, i);
      lastUpdateCellsTime = Time.time;
    }

    // Box around start and end, grown by the radius on each side.
    Bounds set = new Bounds((prevPos + pos) * 0.5f, new Vector3(Mathf.Abs(pos.x - prevPos.x) + radius * 2.0f,
                             Mathf.Abs(pos.y - prevPos.y) + radius * 2.0f, 
                             Mathf.Abs(pos.z - prevPos.z) + radius * 2.0f));

    int x0, y0, z0, x1, y1, z1;
    GetCellIndices(set.min, set.max, out x0, out y0, out z0, out x1, out y1, out z1);

    // A triangle sits in several cells, so the shared buffer is deduplicated. It doubles when full
    // and is never shrunk.
    trisFoundCount = 0;

    //find tris possibly along capsule
    for(int x = x0; x <= x1; x++)
    {
      for(int y = y0; y <= y1; y++)
      {
        for(int z = z0; z <= z1; z++)
        {
          Cell cell = cells[cellsWidth * cellsHeight * z + cellsWidth * y + x];
          for(int i = 0, icount = cell.count; i < icount; i++)
          {
            short triIndex = cell[i];

            bool found = false; 
            for(int j = 0; j < trisFoundCount; j++)
            {
              if(trisFound[j] == triIndex)
              {
                found = true;
                break;
              }
            }

            if(!found)
            {
              if(trisFoundCount == trisFound.Length)
                Array.Resize(ref trisFound, trisFoundCount * 2);
              trisFound[trisFoundCount++] = triIndex;
            }
          }
        }
      }
    }

    TriHit closestHit, tmpHit;

    closestHit       = new TriHit();
    closestHit.ratio = float.MaxValue;
    closestHit.depth = 0.0f;
    int tri          = -1;
    float closestNdv = 0.0f;
    Vector3 newVelocity = Vector3.zero;
    int testFurtherCheckIndex = -1;
    Vector3 relativeVelocity = Vector3.zero;

    for(int i = 0; i < trisFoundCount; i++)
    {
      Tri triangle = tris[trisFound[i]];
      
      if(SphereTriIntersection(prevPos, pos, radius, triangle.i0, triangle.i1, triangle.i2, out tmpHit))
      {
        VerletParticle p0 = particles[triangle.i0];
        VerletParticle p1 = particles[triangle.i1];
        VerletParticle p2 = particles[triangle.i2];

        float ndt = 1 / dt;
        Vector3 av = (p0.x0 - p0.x1) * ndt;
        Vector3 bv = (p1.x0 - p1.x1) * ndt;
        Vector3 cv = (p2.x0 - p2.x1) * ndt;

        Vector3 pv = av * tmpHit.u + bv * tmpHit.v + cv * tmpHit.w;
        Vector3 vv = velocity - pv;

        // Only approaching motion counts. ndv is 0 when separating, so such a hit is never
        // reported but its particles are still pushed.
        float ndv = Mathf.Min(0.0f, Vector3.Dot(vv, tmpHit.normal));

        Vector3 j = 1.5f * ndv / (100.0f / 6.8f) * tmpHit.normal;
        Vector3 pj = j * 12.5f * dt;

        // Lowering x1 by pj raises the implied Verlet velocity x0 - x1 by pj, so the impulse acts
        // without a stored velocity.
        if(p0.dynamic)     
          p0.x1 -= pj * tmpHit.u;

        if(p1.dynamic) 
          p1.x1 -= pj * tmpHit.v;

        if(p2.dynamic) 
          p2.x1 -= pj * tmpHit.w;

        // Moving x0 and x1 together shifts the triangle out of the sphere, 0.04 past contact,
        // without adding velocity.
        if(tmpHit.depth > 0)
        {
          Vector3 dP = -tmpHit.normal * (tmpHit.depth + 0.04f);

          if(p0.dynamic)
          {
            p0.x0 += dP;
            p0.x1 += dP;   
          }

          if(p1.dynamic)
          {
            p1.x0 += dP;     
            p1.x1 += dP;   
          }

          if(p2.dynamic) 
          {
            p2.x0 += dP;    
            p2.x1 += dP; 
          }
          //this way we can count on 1st hit being furthest away from ball position
          tmpHit.point -= tmpHit.normal * tmpHit.depth;
        }

        particles[triangle.i0] = p0;
        particles[triangle.i1] = p1;
        particles[triangle.i2] = p2;

        // The triangle has moved, so its cells are refreshed right away.
        if(tmpHit.depth > 0)
          tris[trisFound[i]].UpdateCellIndices(this, trisFound[i]);

        // The reported hit is the one with the most negative ndv, not the earliest contact.
        if(ndv < closestNdv)
        {
          closestNdv = ndv;
          newVelocity = j;
          relativeVelocity = vv;
          closestHit = tmpHit;
          tri        = trisFound[i];
          testFurtherCheckIndex = trisFound[i];

        }
      }
    }

    if(tri > -1)
    {
      hit.point            = closestHit.point;
      hit.normal           = closestHit.normal;
      hit.initialNormal    = closestHit.initialNormal;
      hit.relativeVelocity = relativeVelocity;
      hit.j                = newVelocity;
      hit.distance         = closestHit.ratio * velocity.magnitude;

      // Below a relative speed of 0.1, j is replaced by a unit vector against the normal.
      if (Mathf.Abs(relativeVelocity.sqrMagnitude) < 0.01f)
      {
        hit.j = -closestHit.normal; //foor soft resolving balls stuck together for whatever reason
      }

      if (testFurtherCheckIndex != -1)
        hit.triangleIndex = testFurtherCheckIndex;

      lastHitTime = TimeManager.time;
      return true;
    }

    return false;

  }

  /// <summary>
  /// Closest point on a triangle by region. s and t run along edge0 and edge1 and stay scaled by
  /// det until the interior case divides by det. Otherwise they are clamped to an edge or vertex.
  /// </summary>
  private Vector3 closesPointOnTriangle(Vector3[] triangle, Vector3 sourcePosition)
  {
    Vector3 edge0 = triangle[1] - triangle[0];
    Vector3 edge1 = triangle[2] - triangle[0];
    Vector3 v0 = triangle[0] - sourcePosition;

    float a = Vector3.Dot(edge0, edge0);
    float b = Vector3.Dot(edge0, edge1);
    float c = Vector3.Dot(edge1, edge1);
    float d = Vector3.Dot(edge0, v0);
    float e = Vector3.Dot(edge1, v0);

    float det = a * c - b * b;
    float s = b * e - c * d;
    float t = b * d - a * e;

    // The point projects on triangle[0]'s side of the edge where s + t = det.
    if (s + t < det)
    {
      if (s < 0f)
      {
        if (t < 0f)
        {
          if (d < 0f)
          {
            s = Mathf.Clamp(-d / a, 0f, 1f);
            t = 0f;
          }
          else
          {
            s = 0f;
            t = Mathf.Clamp(-e / c, 0f, 1f);
          }
        }
        else
        {
          s = 0f;
          t = Mathf.Clamp(-e / c, 0f, 1f);
        }
      }
      else if (t < 0f)
      {
        s = Mathf.Clamp(-d / a, 0f, 1f);
        t = 0f;
      }
      else
      {
        float invDet = 1f / det;
        s *= invDet;
        t *= invDet;
      }
    }
    else
    {
      // Beyond that edge, the answer lies on it or on an adjacent edge.
      if (s < 0f)
      {
        float tmp0 = b + d;
        float tmp1 = c + e;
        if (tmp1 > tmp0)
        {
          float numer = tmp1 - tmp0;
          float denom = a - 2f * b + c;
          s = Mathf.Clamp(numer / denom, 0f, 1f);
          t = 1 - s;
        }
        else
        {
          t = Mathf.Clamp(-e / c, 0f, 1f);
          s = 0f;
        }
      }
      else if (t < 0f)
      {
        if (a + d > b + e)
        {
          float numer = c + e - b - d;
          float denom = a - 2f * b + c;
          s = Mathf.Clamp(numer / denom, 0f, 1f);
          t = 1 - s;
        }
        else
        {
          s = Mathf.Clamp(-e / c, 0f, 1f);
          t = 0f;
        }
      }
      else
      {
        float numer = c + e - b - d;
        float denom = a - 2 * b + c;
        s = Mathf.Clamp(numer / denom, 0f, 1f);
        t = 1f - s;
      }
    }

    return triangle[0] + s * edge0 + t * edge1;
  }
}
