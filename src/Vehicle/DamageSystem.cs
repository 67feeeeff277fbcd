/*
 * Deforms a car's mesh vertices around impact points and keeps an untouched copy of each mesh so
 * it can be repaired. Meshes are gathered from VComp children the first time a hit needs them. A
 * collision records the car and mesh transforms, then a worker thread pushes nearby vertices away
 * from the contact, sets a flag and reports each hit VComp through AddDamage. Update, on the main
 * thread, uploads the vertices once that flag is set. ApplyDamage runs the same deformation at
 * once for one serial, and threadLock guards the vertex arrays and the flag between the two
 * threads.
 */
using UnityEngine;
using System.Threading;
using System.Collections.Generic;

namespace JALVIVIK.Vehicle
{
	public class DamageSystem : MonoBehaviour
	{	
		public 		float   maxMoveDelta 		= 0.5f;
		public 		float 	maxCollisionStrength 	= 30;
		public 		float 	yForceDamp 			= 0.3f;
		public 		float 	demolutionRange 	 	= 0.3f;
		public 		float  	impactDirManipulator 	= 0.75f;
		/// <summary>
		/// Square of demolutionRange, so distances can be compared squared without a square root; a
		/// range of 0.3 gives 0.09.
		/// </summary>
		private 	float   sqrDemRange;
		
		private class DamageMesh
		{
			public  VComp				vcomp;
			public	MeshFilter			meshFilter;
			public	Vector3[]			vertices;
			public	Vector3[]			originalVertices;
		}
			
		private List<DamageMesh>		meshes 		= new List<DamageMesh>();
		

		private bool					threadRunning;
		private Thread					thread;
		/// <summary>
		/// Transforms of each mesh, recorded on the main thread in the same order as meshes, so the
		/// worker reads these lists instead of transforms.
		/// </summary>
		private	List<Vector3>			positions  	= new List<Vector3>();
		private List<Quaternion> 		rotations  	= new List<Quaternion>();
		
		private Vector3					hitPoint;
		private float 					force;
		private Vector3					pos;
		private Quaternion 				rot;
		private bool					updateMeshes;
		private CarLogic				car;

		private System.Object 			threadLock = new System.Object();
		
		private void	Init()
		{
			meshes.Clear();
			
			VComp [] components = GetComponentsInChildren<VComp>();
			foreach(VComp comp in components)
			{
				Add (comp);
			}

			sqrDemRange = demolutionRange * demolutionRange;
			car = gameObject.GetComponent<CarLogic>();
			
			
		}

		void				OnDisable()
		{
			if (threadRunning) 
			{
				threadRunning = false;
				// Waits for the worker to finish so it does not keep changing meshes after the
				// component is disabled.
				thread.Join();	
			}
		}
		void				OnCollisionEnter(Collision hit)
		{
			// Only a car with no CarLogic, no driver, or a driver whose AI is Player or Race takes
			// collision damage.
			if (car!=null && car.Driver!=null && car.Driver.AI!=AIMode.Player && car.Driver.AI!=AIMode.Race)
			{
				return;
			}

			// Meshes load on first use; if none qualify for visual damage, Init runs again on
			// every hit.
			if (meshes.Count == 0) Init();
			
			Vector3 relativeVel = hit.relativeVelocity;
			relativeVel *= yForceDamp;
			Vector3 centerDiff = transform.position - hit.contacts[0].point;
			// Impact strength is the scaled relative speed times how directly the contact normal
			// points at the car's centre. A glancing hit gives a small value, and a normal facing
			// away gives a negative one that the Clamp01 below turns into zero force.
			float speed = relativeVel.magnitude * Vector3.Dot(hit.contacts[0].normal, centerDiff.normalized);
			
			// A hit that arrives while the worker is still running is dropped.
			if (!threadRunning) 
			{
				hitPoint 		= hit.contacts[0].point;
				// With maxCollisionStrength 30, a speed of 15 gives a force of 0.5.
				force 			= Mathf.Clamp01(speed /maxCollisionStrength);
				pos    			= transform.position;
				rot				= Quaternion.Inverse(transform.rotation);

				rotations.Clear();
				positions.Clear();
				
				for(int i=0; i<meshes.Count; i++)
				{
					if (meshes[i].meshFilter != null)
					{
						positions.Add(meshes[i].meshFilter.transform.position);
						rotations.Add(meshes[i].meshFilter.transform.rotation);
					}
					else
					{
						positions.Add(Vector3.zero);
						rotations.Add(Quaternion.identity);
					}
				}
					
				thread = new Thread(this.OnMeshForceThread);
				threadRunning = true;
				thread.Start();
			}
		}

		public void	ApplyDamage(int serial, Vector3 _hitPoint, float _force)
		{
			if (meshes.Count == 0) Init();
			
			// The hit point arrives in car-local space, the same form the worker passes to
			// AddDamage, and is turned into world space here.
			hitPoint 		= transform.position + transform.rotation * _hitPoint;
			force 			= _force;
			pos    			= transform.position;
			rot				= Quaternion.Inverse(transform.rotation);	
							
			for(int i=0; i<meshes.Count; i++)
			if (meshes[i].vcomp.serial == serial)
			if (meshes[i].vertices!=null && meshes[i].vertices.Length > 0)
			{	
				Vector3[] vertices = meshes[i].vertices;
				Vector3 meshPos = meshes[i].meshFilter.transform.position;
				Quaternion meshRot = meshes[i].meshFilter.transform.rotation;
				
				for(int v = vertices.Length-1; v >=0; v--)
				{
					Vector3 worldVertex = meshPos + meshRot * vertices[v];
					Vector3 forcedVertex = worldVertex - hitPoint; 
					
					if (forcedVertex.sqrMagnitude < sqrDemRange)
					{
						Vector3 hitDir = pos - worldVertex;
						hitDir.y = 0;
				
						// Falloff example: with range 0.3, a vertex 0.15 from the hit has r =
						// 0.0225 / 0.09 = 0.25, so it moves force * 0.75 * maxMoveDelta, which is
						// 0.1875 at force 0.5. The push direction is turned 75% of the way from
						// the outward direction toward the flat direction to the car's centre.
						float r = Mathf.Clamp01(forcedVertex.sqrMagnitude / sqrDemRange);
						
						float deform = force * (1.0f - r) * maxMoveDelta;
						Vector3 deformDir = Vector3.Slerp(forcedVertex, hitDir, impactDirManipulator);
						deformDir.Normalize();
						
						deformDir *= deform;

						vertices[v] += rot * deformDir;
					}
				}
			}
			
			// Uploads every mesh, not only those with the given serial.
			if (Application.isPlaying)
			for(int i=0; i<meshes.Count; i++)
			{
				meshes[i].meshFilter.mesh.vertices = meshes[i].vertices;
				meshes[i].meshFilter.mesh.RecalculateBounds();
			}
		}
		
		public void Remove(VComp vcomp)
		{
			// Walks backwards so RemoveAt does not skip the next entry; every mesh with a matching
			// serial is dropped.
			for(int i=meshes.Count-1; i>=0; i--)
			{
				if (meshes[i].vcomp.serial == vcomp.serial)
				{
					meshes.RemoveAt(i);	
				}
			}
		}
		
		public void Add(VComp vcomp)
		{
			if (!Application.isPlaying) return;
			
			if (vcomp.visualDamage)
			{
				Transform model = VFactory.FindChild(vcomp.transform, "3D");
				GameObject modelObject = model != null ? model.gameObject : null;
		
				if (modelObject != null)
				{
					MeshFilter[] filters = modelObject.GetComponentsInChildren<MeshFilter>();
					if (filters != null)
					{
						foreach(MeshFilter filter in filters)
						{
							DamageMesh mesh = new DamageMesh();
							mesh.vcomp 				= vcomp;
							mesh.meshFilter 		= filter;
							// Keeps two copies per filter: vertices is deformed in place, and
							// originalVertices stays as it is for Repair.
							mesh.vertices 			= (Vector3[]) filter.mesh.vertices.Clone();
							mesh.originalVertices 	= (Vector3[]) filter.mesh.vertices.Clone();
							meshes.Add(mesh);
						}
					}
				}
			}
		}

		public void	Repair(VComp vcomp)
		{
			if (!Application.isPlaying) return;
					
			for(int i=0; i<meshes.Count; i++)
			if (meshes[i].vcomp.serial == vcomp.serial)
			{	
				// Clones the array so later damage cannot alter the stored originals.
				meshes[i].vertices = (Vector3[]) meshes[i].originalVertices.Clone();
				meshes[i].meshFilter.mesh.vertices = meshes[i].vertices;
				meshes[i].meshFilter.mesh.RecalculateBounds();
			}
		}

		void Update()
		{
			// Taking the lock makes this wait for a running worker, so vertices are never uploaded
			// halfway through a deformation.
			lock(threadLock)
			{
				if (updateMeshes)
				{
					for(int i=0; i<meshes.Count; i++)
					{
						meshes[i].meshFilter.mesh.vertices = meshes[i].vertices;			
						meshes[i].meshFilter.mesh.RecalculateBounds();
					}
					updateMeshes = false;
				}
			}
		}
		
		private void OnMeshForceThread() 
		{
			lock(threadLock)
			{	
				List<VComp> impacts = new List<VComp>();
				
				threadRunning = true;
				
				for(int i=0; i<meshes.Count; i++)	
				{	
					bool hitMesh = false;
					
					Vector3[] vertices = meshes[i].vertices;
					for(int v = 0; v <vertices.Length; v++)
					{
						Vector3 worldVertex = positions[i] + rotations[i] * vertices[v];

						Vector3 forcedVertex = worldVertex - hitPoint; 
						
						if (forcedVertex.sqrMagnitude < sqrDemRange)
						{
							hitMesh = true;
							
							Vector3 hitDir = pos - worldVertex;
							hitDir.y = 0;
					
							float   r = Mathf.Clamp01(forcedVertex.sqrMagnitude / sqrDemRange);
							
							float deform = force * (1.0f - r) * maxMoveDelta;
							Vector3 deformDir = Vector3.Slerp(forcedVertex, hitDir, impactDirManipulator);
							deformDir.Normalize();
							
							deformDir *= deform;
		
							vertices[v] += rot * deformDir;
						}
					}
					
					// Each VComp is reported once, however many of its meshes were hit.
					if (hitMesh && impacts.IndexOf(meshes[i].vcomp)==-1)
					{
						impacts.Add (meshes[i].vcomp);
					}
				}
				
				if (impacts.Count>0)
				{
					updateMeshes = true;
				}

				threadRunning = false;
				
				foreach(VComp comp in impacts)
				{
					// Turns the hit into car-local space with the inverse car rotation before
					// reporting it.
					Vector3 impactPos = rot * new Vector3(hitPoint.x-pos.x, hitPoint.y-pos.y, hitPoint.z-pos.z);
					comp.AddDamage(impactPos, force);
				}
			}
		}
	}
}
