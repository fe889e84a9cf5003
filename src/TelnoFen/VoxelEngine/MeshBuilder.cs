/*
 * Turns block data into quad geometry and manages the buffers that geometry is written into. A
 * concrete MeshBuilder's Build reads a BoxData (position, visible sides, colours, rotation,
 * texture UV settings) and fills pooled QuadData objects. QuadBuilder.PushQuad transforms each
 * quad, writes it into the DLL.Mesh handed out by the BoxData's MeshHolder, and returns the
 * QuadData to its pool. SingleMeshHolder always hands out one pre-sized mesh. MultiPoolMeshHolder
 * fills a large working buffer and, when it is full or closed, copies it into a mesh taken from
 * static size-class pools. VoxelChunkRenderManager caps active chunk renderers and lets the main
 * thread flush finished ones under a Monitor lock on the renderer list.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
	public abstract class MeshBuilder
	{
		/// <summary>
		/// Fraction by which PushQuad enlarges every quad about its shift point, so that
		/// neighbouring quads overlap slightly.
		/// </summary>
		public static float AdditionalScale = 0.001f;
		public bool needSides;
		public bool transparent;
		public Vector2 uvSize;
		protected bool RotationEnable = true;

		public MeshBuilder(Vector2 uvSize)
		{
			this.uvSize = uvSize;
		}

		/// <summary>
		/// Upper bound on the quads Build pushes for one voxel. BuildSingleVoxel sizes its mesh
		/// from it, and SingleMeshHolder never checks capacity, so an override must cover every
		/// quad its Build can emit.
		/// </summary>
		public virtual int MaxQuadPerVoxel(VoxelData data)
		{
			return 6;
		}

		public void BuildByData(BoxData boxData)
		{
			Build(boxData);
		}

		/// <summary>
		/// Builds one voxel into a fresh mesh of MaxQuadPerVoxel quads. The pooled BoxData is
		/// cleared first, so all sides are visible, colours are white, there is no rotation and the
		/// offset is zero. The BoxData goes back to the pool before the mesh is copied into the
		/// Unity mesh.
		/// </summary>
		public void BuildSingleVoxel(VoxelData data, Mesh sharedMesh)
		{
			var mesh = new DLL.Mesh();
			mesh.SetSize(MaxQuadPerVoxel(data));

			var boxData = BoxDataPool.Get();
			boxData.Clear();
			boxData.meshHolder = new SingleMeshHolder(mesh);
			boxData.voxelData = data;

			Build(boxData);
			BoxDataPool.Release(boxData);
			mesh.FlushToUnity(sharedMesh);
		}

		protected abstract void Build(BoxData boxData);

		/// <summary>
		/// Varies a face's texture per block by position and side, reordering the four UV corners
		/// in place. The result is deterministic, so the same block always gets the same look. It
		/// does nothing when RotationEnable is false, and each effect applies only if the matching
		/// TexUVs flag allows it.
		/// </summary>
		protected void ApplyTextureFlipRotation(BoxData boxData, QuadData quadData, byte side = 0)
		{
			if (!RotationEnable) return;

			var data = boxData.voxelData;
			var uv = data.TexUVs[side];
			Vector2 tl = quadData.uv[0],
				tr = quadData.uv[1],
				br = quadData.uv[2],
				bl = quadData.uv[3];

			// Noise bits pick the effects: bit 0 clear flips X, bit 1 clear flips Y, and bit 2
			// clear rotates by (noise >> 3) % 3 steps.
			int noise = noise3(boxData.x, boxData.y, boxData.z) ^ ChaosRing(boxData.x) ^ ChaosRing(boxData.y) ^ ChaosRing(boxData.z) ^ side;
			noise = ChaosRing(noise) ^ ChaosRing(noise >> 1); //повышаем уровень хаотичности

			Vector2 buffer;
			if (uv.FlipX && (noise & 1) == 0)
			{
				buffer = tl;
				tl = tr;
				tr = buffer;
				buffer = bl;
				bl = br;
				br = buffer;
			}

			if (uv.FlipY && (noise & 2) == 0)
			{
				buffer = tl;
				tl = bl;
				bl = buffer;
				buffer = tr;
				tr = br;
				br = buffer;
			}

			if (uv.Rotate && (noise & 4) == 0)
			{
				// C# remainder keeps the sign, so a negative noise gives 0, -1 or -2 here and the
				// loop runs zero times. For noise = 40 (bit 2 clear), 40 >> 3 = 5, and 5 % 3 = 2
				// quarter turns.
				var clock = (noise >> 3) % 3;
				for (var i = 0; i < clock; i++)
				{
					buffer = tl;
					tl = tr;
					tr = br;
					br = bl;
					bl = buffer;
				}
			}


			quadData.uv[0] = tl;
			quadData.uv[1] = tr;
			quadData.uv[2] = br;
			quadData.uv[3] = bl;
		}

		/// <summary>
		/// Folds higher bits down by XOR with arithmetic right shifts. Shifting a negative int
		/// keeps it negative.
		/// </summary>
		private int ChaosRing(int i) => i ^ i >> 2 ^ i >> 4 ^ i >> 8 ^ i >> 10;
		/// <summary>
		/// Int arithmetic is unchecked by default, so the product wraps on overflow instead of
		/// throwing.
		/// </summary>
		private int next(int x) => x * 1103515245 + 12345;
		private int noise3(int x, int y, int z) => next(next(next(x) ^ y) ^ z);

		private void RotateInverse(byte rotor, bool[] sides)
		{
		}
	}

	/// <summary>
	/// Hands out the same mesh for every request, with no capacity check.
	/// </summary>
	public class SingleMeshHolder : MeshHolder
	{
		public SingleMeshHolder(DLL.Mesh mesh)
		{
			currentMesh_ = mesh;
		}

		internal override DLL.Mesh GetMeshForOneQuad()
		{
			return currentMesh_;
		}


		internal override DLL.Mesh GetMeshForQuads(int count)
		{
			return currentMesh_;
		}
	}

	/// <summary>
	/// Collects quads in one working buffer and moves full batches into pooled meshes listed in
	/// meshes, which Release hands back.
	/// </summary>
	public class MultiPoolMeshHolder : MeshHolder
	{
		/// <summary>
		/// Static and built only by the first holder constructed, so every holder shares it. After
		/// sorting, indexes follow ascending size, and poolSizeIndex stores such an index.
		/// </summary>
		private static List<SizedMeshPool> pool_;

		public List<DLL.Mesh> meshes;

		private readonly DLL.Mesh buffer;
		private readonly bool useExactMesh_;

		public MultiPoolMeshHolder(bool useExactMesh)
		{
			useExactMesh_ = useExactMesh;
			meshes = new List<DLL.Mesh>();
			buffer = new DLL.Mesh();
			var totalMeshSize = 16000;
			var meshCount = 20;

			buffer.SetSize(totalMeshSize);


			var faceSize = totalMeshSize / meshCount;
			var innerSize = 128;

			// Creates two size series: 128 × (1..20), which is 128 to 2560 quads, and 800 ×
			// (1..20), which is 800 to 16000 quads (800 = 16000 / 20). Each pool is asked for one
			// mesh and given it back.
			if (pool_ == null)
			{
				pool_ = new List<SizedMeshPool>();
				
				for (var i = 0; i < meshCount; i++)
				{
					var sizedPool = new SizedMeshPool();
					sizedPool.size = innerSize * (i + 1);
					pool_.Add(sizedPool);
					sizedPool.Release(sizedPool.Get());
				}

				for (var i = 0; i < meshCount; i++)
				{
					var sizedPool = new SizedMeshPool();
					sizedPool.size = faceSize * (i + 1);
					pool_.Add(sizedPool);
					sizedPool.Release(sizedPool.Get());
				}

				pool_.Sort((a, b) => a.size.CompareTo(b.size));
			}
		}

		internal override DLL.Mesh GetMeshForOneQuad()
		{
			return GetMeshForQuads(1);
		}

		/// <summary>
		/// If count more quads would exceed the buffer's capacity, the filled part is moved out
		/// first. Callers always write into the same buffer, starting at visibleQuadCount.
		/// </summary>
		internal override DLL.Mesh GetMeshForQuads(int count)
		{
			if (buffer.visibleQuadCount + count > buffer.MaxQuadCount)
			{
				CloseBuffer();
			}

			return buffer;
		}

		/// <summary>
		/// Copies the used part of the buffer into a new exact-size mesh or into the smallest
		/// pooled size that fits, then resets the buffer to empty. Does nothing when no quads are
		/// pending.
		/// </summary>
		public void CloseBuffer()
		{
			DLL.Mesh mesh = null;
			if (buffer.visibleQuadCount > 0)
			{
				if (useExactMesh_)
				{
					mesh = new DLL.Mesh();
					mesh.SetSize(buffer.visibleQuadCount);
				}
				else
					for (var i = 0; i < pool_.Count; i++)
					{
						// Pools are sorted ascending, so the first fit is the smallest. For 900
						// quads, the sorted list runs 768, 800, 896, 1024, so a 1024-quad mesh is
						// used.
						if (pool_[i].size >= buffer.visibleQuadCount)
						{
							mesh = pool_[i].Get();
							mesh.poolSizeIndex = i;
							// A pooled mesh with no vertex array has never been sized, so it is
							// allocated at the pool's full size. FillRestOfMeshWithVoid then
							// covers the slots past visibleQuadCount.
							if (mesh.vertices == null) mesh.SetSize(pool_[i].size);
							break;
						}
					}

				mesh.visibleQuadCount = buffer.visibleQuadCount;
				buffer.CopyTo(mesh);
				meshes.Add(mesh);
				mesh.FillRestOfMeshWithVoid();
				buffer.visibleQuadCount = 0;
			}
		}

		/// <summary>
		/// Returns every collected mesh to the pool recorded in its poolSizeIndex (exact-size meshes
		/// belong to no pool), then empties the list.
		/// </summary>
		public void Release()
		{
			for (var i = 0; i < meshes.Count; i++)
			{
				var mesh = meshes[i];
				if (!useExactMesh_) pool_[mesh.poolSizeIndex].Release(mesh);
			}

			meshes.Clear();
		}

		private class SizedMeshPool : ThreadObjectPool<DLL.Mesh>
		{
			public int size;
		}
	}

	/// <summary>
	/// Source of the mesh that QuadBuilder writes into.
	/// </summary>
	public abstract class MeshHolder
	{
		protected DLL.Mesh currentMesh_;

		internal abstract DLL.Mesh GetMeshForOneQuad();
		internal abstract DLL.Mesh GetMeshForQuads(int count);

		public void SetMesh(Mesh mesh)
		{
			currentMesh_.FlushToUnity(mesh);
		}
	}
	
	public struct MeshID : System.IEquatable<MeshID>
	{
		public int quadCount;
		public int uniqueID;

		public MeshID(int quadCount, int uniqueID)
		{
			this.quadCount = quadCount;
			this.uniqueID = uniqueID;
		}

		public bool Equals(MeshID other) => quadCount == other.quadCount && uniqueID == other.uniqueID;
	}

	public class BoxDataPool
	{
		/// <summary>
		/// One shared pool for all threads. Get can return an instance used before, so callers
		/// reset it, as BuildSingleVoxel does with Clear.
		/// </summary>
		private static ThreadObjectPool<BoxData> instance = new ThreadObjectPool<BoxData>();

		public static BoxData Get()
		{
			return instance.Get();
		}

		public static void Release(BoxData data)
		{
			instance.Release(data);
		}
	}

	public class QuadDataPool
	{
		private static ThreadObjectPool<QuadData> instance = new ThreadObjectPool<QuadData>();

		public static QuadData Get()
		{
			return instance.Get();
		}

		public static void Release(QuadData data)
		{
			instance.Release(data);
		}
	}

	public class BoxData
	{
		public MeshHolder meshHolder;
		public VoxelData voxelData;

		/// <summary>
		/// One visibility flag per face, indexed 0 to 5 in the side order the builders use: 0 +X, 1
		/// −X, 2 +Y, 3 −Y, 4 +Z, 5 −Z.
		/// </summary>
		public bool[] sides;
		public Color[] colors;

		public byte rotation;
		public Quaternion rotor;
		public Vector3 offset;

		public int x, y, z;

		public BoxData()
		{
			sides = new bool[6];
			colors = new Color[7];
			Clear();
		}

		internal void SetOffset(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			offset = new Vector3(x, y, z);
		}

		/// <summary>
		/// Sets rotor from rotation and replaces sides and colors with rotated arrays, so lookups
		/// by side index afterwards see the rotated layout.
		/// </summary>
		internal void TryRotate()
		{
			rotor = VoxelMath.GetRotation(rotation);
			if (sides != null) sides = ArrayRotator<bool>.Rotate(rotation, sides);
			if (colors != null) colors = ArrayRotator<Color>.Rotate(rotation, colors);
		}

		internal void SetOffset(VoxelKey voxelKey)
		{
			SetOffset(voxelKey.x, voxelKey.y, voxelKey.z);
		}

		/// <summary>
		/// Resets the instance for reuse: offset and x, y, z to zero, every side visible, every
		/// colour white, no rotation.
		/// </summary>
		internal void Clear()
		{
			SetOffset(0, 0, 0);
			for (var i = 0; i < sides.Length; i++) sides[i] = true;
			for (var i = 0; i < colors.Length; i++) colors[i] = Color.white;
			rotation = 0;
			rotor = Quaternion.identity;
		}
	}

	public class QuadData
	{
		public Vector3 size;
		public Vector3 shift;
		public Vector3 normal;
		public Color32[] colors;
		public Vector2[] uv;
		public Vector3[] vertices;
		public Color mainColor;

		public QuadData()
		{
			size = Vector3.one;
			// Defaults to the unit cube's centre (0.5, 0.5, 0.5). PushQuad rotates and scales
			// vertices about this point.
			shift = size * 0.5f;
			vertices = new Vector3[4];
			uv = new Vector2[4];
			colors = new Color32[4];
		}

		public void SetColors(Color color)
		{
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;
		}
	}

	public class QuadBuilder
	{
		/// <summary>
		/// Appends one quad to the holder's mesh and releases data back to its pool, so the caller
		/// must not touch data afterwards. Each vertex is moved relative to shift, rotated when
		/// rotation is nonzero, enlarged by AdditionalScale, moved back, offset by the block
		/// position, and finally scaled component-wise by size.
		/// </summary>
		public static void PushQuad(BoxData boxData, QuadData data)
		{
			var meshData = boxData.meshHolder.GetMeshForOneQuad();
			// Quads are packed in order. For visibleQuadCount = 2, vertices 8–11 and triangle
			// slots 12–17 are written, with indices 11, 9, 8 and 11, 10, 9.
			var vert = meshData.visibleQuadCount * 4;
			var tris = meshData.visibleQuadCount * 6;

			Vector3 vert3;

			Vector3 normal = boxData.rotation > 0 ? boxData.rotor * data.normal : data.normal;
			for (var i = 0; i < 4; i++)
			{
				if (boxData.rotation > 0)
					vert3 = boxData.rotor * (data.vertices[i] - data.shift) * (1 + MeshBuilder.AdditionalScale) +
					        data.shift + boxData.offset;
				else
					vert3 = (data.vertices[i] - data.shift) * (1 + MeshBuilder.AdditionalScale) + data.shift +
					        boxData.offset;

				vert3 = Vector3.Scale(vert3, data.size);
				
				meshData.vertices[vert + i] = vert3;
				meshData.normals[vert + i] = normal;
				meshData.colors[vert + i] = data.colors[i];
				meshData.uv[vert + i] = data.uv[i];
			}

			meshData.triangles[tris] = 3 + vert;
			meshData.triangles[tris + 1] = 1 + vert;
			meshData.triangles[tris + 2] = 0 + vert;
			meshData.triangles[tris + 3] = 3 + vert;
			meshData.triangles[tris + 4] = 2 + vert;
			meshData.triangles[tris + 5] = 1 + vert;

			// Must come after the writes, since the next quad's slots are computed from this
			// count.
			meshData.visibleQuadCount++;

			QuadDataPool.Release(data);
		}
	}


	public class SlabBuilder : AdjustableBuilder
	{
		public SlabBuilder(Vector2 uvSize) : base(uvSize)
		{
		}
	}

	/// <summary>
	/// Stair shape: the lower half is a full slab, and the upper half covers only x from 0.5 to 1.
	/// </summary>
	public class StairBuilder : BoxBuilder
	{
		public StairBuilder(Vector2 uvSize) : base(uvSize)
		{
			transparent = true;
		}

		public override int MaxQuadPerVoxel(VoxelData data)
		{
			// Sides 1, 2, 4 and 5 push up to two quads each, and sides 0 and 3 go through
			// BuildBoxQuad.
			return 10;
		}

		protected override void Build(BoxData boxData)
		{
			MakeSidePX(boxData);
			MakeSideNX(boxData);
			MakeSidePY(boxData);
			MakeSideNY(boxData);
			MakeSidePZ(boxData);
			MakeSideNZ(boxData);
		}

		private void MakeSidePX(BoxData boxData)
		{
			byte side = 0;
			if (boxData.sides[side])
			{
				BuildBoxQuad(boxData, side);
			}
		}

		private void MakeSideNX(BoxData boxData)
		{
			byte side = 1;
			var uv = boxData.voxelData.TexUVs[side];
			var data = QuadDataPool.Get();

			CalcUVOffset(data.uv, uv);
			// Corner names follow the order CalcUVOffset wrote them in. cl and ct are edge
			// midpoints, which split the texture in half for the two steps.
			Vector3 bl = data.uv[0], br = data.uv[1], tr = data.uv[2], tl = data.uv[3];

			var cl = (tr + br) / 2;
			var ct = (bl + tl) / 2;
			data.SetColors(boxData.colors[side]);
			data.uv[0] = bl;
			data.uv[1] = br;
			data.uv[2] = cl;
			data.uv[3] = ct;
			// Upper step face at x = 0.5, covering y from 0.5 to 1.
			data.vertices[0] = new Vector3(0.5f, 1, 0f);
			data.vertices[1] = new Vector3(0.5f, 1, 1f);
			data.vertices[2] = new Vector3(0.5f, .5f, 1f);
			data.vertices[3] = new Vector3(0.5f, .5f, 0f);
			data.normal = normalesBySide_[side];

			QuadBuilder.PushQuad(boxData, data);

			if (boxData.sides[side])
			{
				data = QuadDataPool.Get();
				data.SetColors(boxData.colors[side]);
				data.uv[0] = ct;
				data.uv[1] = cl;
				data.uv[2] = tr;
				data.uv[3] = tl;
				// Lower face at x = 0, covering y from 0 to 0.5, textured with the other half of
				// the image.
				data.vertices[0] = new Vector3(0, .5f, 0f);
				data.vertices[1] = new Vector3(0, .5f, 1f);
				data.vertices[2] = new Vector3(0, 0, 1f);
				data.vertices[3] = new Vector3(0, 0, 0f);
				data.normal = normalesBySide_[side];

				QuadBuilder.PushQuad(boxData, data);
			}
		}

		private void MakeSidePY(BoxData boxData)
		{
			byte side = 2;
			var uv = boxData.voxelData.TexUVs[side];
			var data = QuadDataPool.Get();

			CalcUVOffset(data.uv, uv);
			ApplyTextureFlipRotation(boxData, data, side);
			Vector3 bl = data.uv[0], br = data.uv[1], tr = data.uv[2], tl = data.uv[3];

			var cl = (tl + bl) / 2;
			var ct = (br + tr) / 2;

			data.SetColors(boxData.colors[side]);
			data.uv[0] = tl;
			data.uv[1] = cl;
			data.uv[2] = ct;
			data.uv[3] = tr;
			// Tread of the lower step at y = 0.5 over x from 0 to 0.5, using one half of the
			// flipped or rotated texture.
			data.vertices[0] = new Vector3(0, .5f, 0);
			data.vertices[1] = new Vector3(.5f, .5f, 0);
			data.vertices[2] = new Vector3(.5f, .5f, 1);
			data.vertices[3] = new Vector3(0, .5f, 1);
			data.normal = normalesBySide_[side];

			QuadBuilder.PushQuad(boxData, data);

			if (boxData.sides[side])
			{
				data = QuadDataPool.Get();
				data.mainColor = boxData.colors[side];
				data.SetColors(boxData.colors[side]);
				data.uv[0] = cl;
				data.uv[1] = bl;
				data.uv[2] = br;
				data.uv[3] = ct;
				// Top of the upper step at y = 1 over x from 0.5 to 1, using the remaining half.
				data.vertices[0] = new Vector3(0.5f, 1, 0);
				data.vertices[1] = new Vector3(1, 1, 0);
				data.vertices[2] = new Vector3(1, 1, 1);
				data.vertices[3] = new Vector3(0.5f, 1, 1);
				data.normal = normalesBySide_[side];

				QuadBuilder.PushQuad(boxData, data);
			}
		}

		private void MakeSideNY(BoxData boxData)
		{
			byte side = 3;
			if (boxData.sides[side])
			{
				BuildBoxQuad(boxData, side);
			}
		}

		private void MakeSidePZ(BoxData boxData)
		{
			byte side = 4;
			if (boxData.sides[side])
			{
				var uv = boxData.voxelData.TexUVs[side];
				var data = QuadDataPool.Get();

				CalcUVOffset(data.uv, uv);
				ApplyTextureFlipRotation(boxData, data, side);
				Vector3 bl = data.uv[0], br = data.uv[1], tr = data.uv[2], tl = data.uv[3];

				data.SetColors(boxData.colors[side]);
				// Two quads together form the L-shaped side at z = 1: a full-width lower half and
				// the upper-right quarter.
				data.vertices[0] = new Vector3(0, .5f, 1f);
				data.vertices[1] = new Vector3(1, .5f, 1f);
				data.vertices[2] = new Vector3(1, 0, 1f);
				data.vertices[3] = new Vector3(0, 0, 1f);
				data.uv[0] = (bl + tl) / 2;
				data.uv[1] = (br + tr) / 2;
				data.uv[2] = tr;
				data.uv[3] = tl;
				data.normal = normalesBySide_[side];
					
				QuadBuilder.PushQuad(boxData, data);

				data = QuadDataPool.Get();
				data.mainColor = boxData.colors[side];
				data.SetColors(boxData.colors[side]);
				data.vertices[0] = new Vector3(.5f, 1, 1);
				data.vertices[1] = new Vector3(1, 1, 1);
				data.vertices[2] = new Vector3(1, .5f, 1);
				data.vertices[3] = new Vector3(.5f, .5f, 1);
				data.uv[0] = (bl + br) / 2;
				data.uv[1] = br;
				data.uv[2] = (tr + br) / 2;
				// Average of all four corners, which is the texture centre and matches the
				// quarter's inner corner (0.5, 0.5).
				data.uv[3] = (bl + br + tr + tl) / 4;
				data.normal = normalesBySide_[side];
				
				QuadBuilder.PushQuad(boxData, data);
			}
		}

		private void MakeSideNZ(BoxData boxData)
		{
			byte side = 5;
			if (boxData.sides[side])
			{
				var uv = boxData.voxelData.TexUVs[side];
				var data = QuadDataPool.Get();
				CalcUVOffset(data.uv, uv);
				ApplyTextureFlipRotation(boxData, data, side);
				Vector3 bl = data.uv[0], br = data.uv[1], tr = data.uv[2], tl = data.uv[3];

				data.SetColors(boxData.colors[side]);
				// Same L-shape as the +Z side, mirrored onto the z = 0 plane.
				data.vertices[0] = new Vector3(1, .5f, 0);
				data.vertices[1] = new Vector3(0, .5f, 0);
				data.vertices[2] = new Vector3(0, 0, 0);
				data.vertices[3] = new Vector3(1, 0, 0);
				data.uv[0] = (bl + tl) / 2;
				data.uv[1] = (br + tr) / 2;
				data.uv[2] = tr;
				data.uv[3] = tl;
				data.normal = normalesBySide_[side];
				
				QuadBuilder.PushQuad(boxData, data);

				data = QuadDataPool.Get();
				data.mainColor = boxData.colors[side];
				data.SetColors(boxData.colors[side]);
				data.vertices[0] = new Vector3(1, 1, 0);
				data.vertices[1] = new Vector3(.5f, 1, 0);
				data.vertices[2] = new Vector3(.5f, .5f, 0);
				data.vertices[3] = new Vector3(1, .5f, 0);
				data.uv[0] = bl;
				data.uv[1] = (bl + br) / 2;
				data.uv[2] = (bl + br + tr + tl) / 4;
				data.uv[3] = (tl + bl) / 2;
				data.normal = normalesBySide_[side];
				
				QuadBuilder.PushQuad(boxData, data);
			}
		}
	}

	public class VoxelChunkRenderManager
	{
		private VoxelManager voxelManager_;
		public List<VoxelChunkRenderer> renderers;
		public ThreadObjectPool<VoxelChunkRenderer> pool;

		private List<VoxelChunkRenderer> flushQueue_;

		/// <summary>
		/// Each flag is set while one side holds the renderer-list lock. Worker-side adding refuses
		/// to run when the Unity-thread flag is set, and flushing returns early when the
		/// calculation flag is set.
		/// </summary>
		private bool lockedByCalculations_;
		private bool lockedByUnityThread_;

		private int maxRenderersCount = 4;
		
		public VoxelChunkRenderManager()
		{
			flushQueue_ = new List<VoxelChunkRenderer>();
			renderers = new List<VoxelChunkRenderer>();
			pool = new ThreadObjectPool<VoxelChunkRenderer>();
		}

		/// <summary>
		/// Takes a renderer from the pool and assigns it to chunk, unless maxRenderersCount
		/// renderers are already active and force is false. The finally block clears the flag and
		/// releases the lock on every exit, including the early returns.
		/// </summary>
		public bool TryAddRenderer(VoxelChunk chunk, out VoxelChunkRenderer renderer, bool force = false)
		{
			renderer = null;
			try
			{
				Monitor.Enter(renderers);
				if (lockedByUnityThread_) return false;
				lockedByCalculations_ = true;

				if (force || renderers.Count < maxRenderersCount)
				{
					renderer = pool.Get();
					renderers.Add(renderer);
					renderer.Assign(chunk);
					return true;
				}

				return false;
			}
			finally
			{
				lockedByCalculations_ = false;
				Monitor.Exit(renderers);
			}
		}

		internal void Release(VoxelChunkRenderer renderer)
		{
			renderer.Release();
			renderers.Remove(renderer);
			pool.Release(renderer);
		}

		internal void Render(VoxelChunkRenderer renderer)
		{
			renderer.Render();
		}

		/// <summary>
		/// Runs the whole pipeline on the calling thread. It passes force so the renderer cap is
		/// ignored, and advances the chunk's state in order before and after rendering, then
		/// flushes and releases the renderer at once.
		/// </summary>
		internal void RenderAndFlushSync(VoxelChunk chunk)
		{
			TryAddRenderer(chunk, out var renderer, force: true);
			chunk.UpdateState((int)ChunkEvents.BeginBuildRender);

			chunk.UpdateState((int)ChunkEvents.RenderComplete);
			renderer.Render();
			
			chunk.UpdateState((int)ChunkEvents.RenderCompleteOnMainThread);
			renderer.FlushChunkAndReleaseRenderer();
		}

		/// <summary>
		/// Main-thread step that flushes renderers whose chunk has reached
		/// RenderCompleteOnMainThread. Renderers are queued first and flushed in a second loop.
		/// Scanning stops after the first finished renderer that has a mesh, so each call flushes
		/// at most one mesh plus any finished, meshless renderers found before it.
		/// </summary>
		public void TryFlushMesh()
		{
			if (voxelManager_ == null) SingletonManager.Get(out voxelManager_);
			try
			{
				Monitor.Enter(renderers);
				if (lockedByCalculations_) return;
				lockedByUnityThread_ = true;
				for (var i = 0; i < voxelManager_.Renderer.renderers.Count; i++)
				{
					var renderer = voxelManager_.Renderer.renderers[i];

					var chunk = renderer.Chunk;
					if (chunk != null && chunk.Is((int)ChunkEvents.RenderCompleteOnMainThread))
					{
						flushQueue_.Add(renderer);
						if (renderer.HasMesh) break;
					}
				}

				for (var i = 0; i < flushQueue_.Count; i++)
				{
					var renderer = flushQueue_[i];
					renderer.FlushChunkAndReleaseRenderer();
				}

				flushQueue_.Clear();
			}
			finally
			{
				lockedByUnityThread_ = false;
				Monitor.Exit(renderers);
			}
		}
	}
}
