/*
 * Describes the island a session plays on, built from a private-island record, a common PVP island
 * record or a bare map path. It also answers whether a voxel there may be changed. The record
 * constructors resolve the map URL and an optional prerendered mesh URL, then LoadRegions builds
 * one allowed box and a list of forbidden boxes that IsAllowChange tests keys against. The dig,
 * build and teleport properties read flag bits of the common record and fall back to fixed
 * defaults when there is none.
 */
using System;
using System.Collections.Generic;
using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine;
using TelnoFen.VoxelGenerator;

namespace TelnoFen.MagicCraft.Content
{
	public class Island
	{
		public bool IsOfficial { get; private set; }
		public string MapFileURL { get; private set; }
		public string MapMeshURL { get; private set; }

		public IslandsEntries islandsEntry { get; private set; }
		public CommonIslandsEntries commonIslandsEntry { get; private set; }

		public bool IsPrivateIsland => islandsEntry != null;
		public bool IsPVPIsland => commonIslandsEntry != null;

		// Интересные регионы, которые могуь меняться в течении всей сессии. Это всегда костыли для клиента
		// В текущей реализации это регионы котрые разрешено и запрещено менять для PVP
		public Region AllowedRegion;
		public List<Region> ForbiddenRegions;
		/// <summary>
		/// Builds the allowed box from the private record's changeable area, with y always spanning
		/// 0 to 256, or a 0..256 cube when there is no private record. It then collects every
		/// invariable area whose island_id matches the common record's key. Example: x1=10, z1=20,
		/// x2=50, z2=60 gives min (10,0,20) and max (50,256,60).
		/// </summary>
		private void LoadRegions()
		{
			int intKey = 0;

			AllowedRegion = new Region(default(VoxelKey), default(VoxelKey));
			if (islandsEntry != null)
			{
				intKey = islandsEntry.intKey;
				AllowedRegion.min.Set(islandsEntry.changeable_area_x1,0,islandsEntry.changeable_area_z1);
				AllowedRegion.max.Set(islandsEntry.changeable_area_x2,256,islandsEntry.changeable_area_z2);
			}
			else
			{
				AllowedRegion.min.Set(0,0,0);
				AllowedRegion.max.Set(256,256,256);
			}

			ForbiddenRegions = new List<Region>();
			if (commonIslandsEntry != null)
			{
				intKey = commonIslandsEntry.intKey;
				// Walks the whole invariable-area table, so the cost grows with the areas of all
				// islands, not just this one.
				foreach (KeyValuePair<int, CommonIslandInvariableAreasEntries> kvp in ContentMap.CommonIslandInvariableAreas)
				{
					if (kvp.Value.island_id == intKey)
					{
						Region reg = new Region(default(VoxelKey), default(VoxelKey));
						reg.min.Set(kvp.Value.x1,kvp.Value.y1,kvp.Value.z1);
						reg.max.Set(kvp.Value.x2,kvp.Value.y2,kvp.Value.z2);
						ForbiddenRegions.Add(reg);
					}
				}
			}
		}

		public Island(IslandsEntries entry)
		{
			if (entry == null)
				ThrowException();
			
			Log.Temp(entry.client_map_file, entry.prerendered_mesh);
			
			MapFileURL = entry.GetFullClientMapPath();
			if (!string.IsNullOrEmpty(entry.prerendered_mesh))
				MapMeshURL = entry.GetFullPrerenderedMeshPath();
			islandsEntry = entry;
			IsOfficial = true;
			LoadRegions();
		}

		public Island(CommonIslandsEntries entry)
		{
			if (entry == null)
				ThrowException();
			
			MapFileURL = entry.GetFullMapPath();
			if (!string.IsNullOrEmpty(entry.prerendered_mesh))
				MapMeshURL = entry.GetFullPrerenderedMeshPath();
			commonIslandsEntry = entry;
			IsOfficial = true;
			LoadRegions();
		}

		/// <summary>
		/// A map-path island is unofficial and never runs LoadRegions, so AllowedRegion and
		/// ForbiddenRegions stay null.
		/// </summary>
		public Island(string mapFile)
		{
			if (string.IsNullOrEmpty(mapFile))
				ThrowException();

			MapFileURL = mapFile;
			IsOfficial = false;
		}

		/// <summary>
		/// A key passes only if it lies inside AllowedRegion and inside none of ForbiddenRegions;
		/// how boundaries count follows Region.Test. A null AllowedRegion, as on a map-path island,
		/// allows every change before the forbidden list is ever touched.
		/// </summary>
		public bool IsAllowChange(VoxelKey GlobalKey) //тест на возможность запрешена ли операция изменению
		{
			if (AllowedRegion == null) // если грить некуда
				return true;
			if (AllowedRegion.Test(GlobalKey)) // если попал в регион разрешений
			{
				if (ForbiddenRegions.Count != 0) // если есть массив запрещенных регионов
				{
					foreach (var r in ForbiddenRegions)
					{
						if (r.Test(GlobalKey))
							return false; // если попал в запрещенный
					}
				}
				return true;				
			}
			return false;

		}

		public string CommonIslandDescription => commonIslandsEntry != null ? commonIslandsEntry.description : string.Empty;
		public string CommonIslandLoadingDescription => commonIslandsEntry != null ? commonIslandsEntry.loading_description : string.Empty;

		/// <summary>
		/// Without a common record the lifetime is 0 and both descriptions are empty strings.
		/// </summary>
		public int CommonIslandLifeTime => commonIslandsEntry != null ? commonIslandsEntry.ttl : 0;

		/// <summary>
		/// Reads bits 0, 1 and 2 of flags through VoxelMath.GetBit for dig, build and instant
		/// teleport. The byte cast keeps only the low 8 bits of flags. Without a common record,
		/// digging and building are allowed and instant teleport is not.
		/// </summary>
		public bool CanDig => commonIslandsEntry != null ? VoxelMath.GetBit((byte)commonIslandsEntry.flags, 0) : true;
		public bool CanBuild => commonIslandsEntry != null ? VoxelMath.GetBit((byte)commonIslandsEntry.flags, 1) : true;
		public bool IsInstantTeleportation => commonIslandsEntry != null ? VoxelMath.GetBit((byte)commonIslandsEntry.flags, 2) : false;

		/// <summary>
		/// Shared by all constructors to reject a null record or an empty path, so no island is
		/// built from missing input.
		/// </summary>
		private void ThrowException()
		{
			throw new Exception("Island need not null instance of IslandsEntries, CommonIslandsEntries or Not Empty string!");
		}
	}
}
