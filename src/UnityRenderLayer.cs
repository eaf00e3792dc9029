/*
 * Builds one dynamic quad mesh per render layer from arrays the game fills each frame. Drawing
 * writes into the fixed-size MX arrays, which hold X_QUADS_MIN+(X_STEPS-1)*X_QUADS_STEP quads
 * (1408 with the defaults). EndDrawing or EndDrawing2 then rounds the used quad count up to a size
 * bucket, blanks the unused quads in that bucket, and copies into arrays of just that size.
 * DrawFinal uploads these arrays to the Mesh and rebuilds triangles only when the bucket changed.
 * material must be set before InitRenderLayer, which prepares the EndDrawing2 path.
 */
using UnityEngine;

public class UnityRenderLayer : MonoBehaviour
{
	//Rendering
	public Material material;
	public string layer_name;

	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;
	public Mesh mesh;

	//Adjustable Stream Arrays
	public Vector3[] b_vertices;
	public Vector2[] b_UVs;
	public Color[] b_colors;
	public int[] b_triIndices;
	public int numTotalQuads;
	public int quadIndex;
	
	public int prevXSteps;
	/// <summary>
	/// Set when the bucket size changes; DrawFinal then clears the mesh and uploads new triangle
	/// indices.
	/// </summary>
	public bool meshReset;
	
	//Adjustable Stream size
	public int low_power_cutoff = 1;
	public int X_QUADS_MIN = 256;
	public int X_QUADS_STEP = 128;
	public int X_STEPS = 10;
	
	/// <summary>
	/// Per-bucket array sets built by InitXArrays and read by EndDrawing; EndDrawing2 instead uses
	/// the single AX set, which is resized on demand.
	/// </summary>
	private int[] XnumQuads;
	private Vector3[][] Xvertices;
	private Vector2[][] XUVs;
	private Color[][] Xcolors;
	private int[][] XtriIndices;
	
	public int MXnumQuads;
	public Vector3[] MXvertices;
	public Vector2[] MXUVs;
	public Color[] MXcolors;
	
	private int AXnumQuads;
	private Vector3[] AXvertices;
	private Vector2[] AXUVs;
	private Color[] AXcolors;
	private int[] AXtriIndices;
	
	public void InitRenderLayer(int queue) {
		//Set Components
		gameObject.AddComponent("MeshFilter");
		gameObject.AddComponent("MeshRenderer");
		meshFilter = (MeshFilter) GetComponent(typeof(MeshFilter));
		meshRenderer = (MeshRenderer) GetComponent(typeof(MeshRenderer));
		meshRenderer.renderer.material = material;
		// The render queue value is also the layer's RenderLayers value, which gives the layer its
		// name.
		meshRenderer.renderer.material.renderQueue = queue;
		
		//Create new mesh
		mesh = meshFilter.mesh;
		
		layer_name = ((Ralvelia.RenderLayers)queue).ToString();
		
		// Must precede InitializeMeshArrays, which assigns the b_ arrays this call sets up.
		InitXArrays2();
		InitializeMeshArrays();
	}

	public void SetTexture(Texture new_texture) {
		meshRenderer.renderer.material.mainTexture = new_texture;
	}

	public void InitializeMeshArrays() {
		mesh.vertices = b_vertices;
		mesh.uv = b_UVs;
		mesh.colors = b_colors;
		mesh.triangles = b_triIndices;
	}
	
	//Init dynamically wrapping mesh
	public void InitXArrays2() {
		//Max Arrays
		MXnumQuads = X_QUADS_MIN+(X_STEPS-1)*X_QUADS_STEP;
		MXvertices = new Vector3[MXnumQuads*4];
		MXUVs = new Vector2[MXnumQuads*4];
		MXcolors = new Color[MXnumQuads*4];
		
		// Starts at the smallest bucket of X_QUADS_MIN quads.
		ResetAXArrays(0);
		
		prevXSteps = 0;
		meshReset = true;
		b_vertices  = AXvertices;
		b_UVs       = AXUVs;
		b_colors    = AXcolors;
		b_triIndices = AXtriIndices;
	}
	
	//Init arrays for the meshes
	public void InitXArrays() {
		//Initialize Arrays
		XnumQuads = new int[X_STEPS];
		Xvertices = new Vector3[X_STEPS][];
	    XUVs      = new Vector2[X_STEPS][];
	    Xcolors   = new Color[X_STEPS][];
		XtriIndices = new int[X_STEPS][];
		
		int curQuads;
		
		//Set the arrays for the different X meshes
		for (int i = 0; i < X_STEPS; i++) {
			curQuads = X_QUADS_MIN+i*X_QUADS_STEP;
			XnumQuads[i] = curQuads;
			Xvertices[i] = new Vector3[curQuads*4];
			XUVs[i] = new Vector2[curQuads*4];
			Xcolors[i] = new Color[curQuads*4];
			XtriIndices[i] = new int[curQuads*6];
			for (int j = 0; j < curQuads; j ++) {
				// Each quad's four corners form two triangles, (0,1,3) and (3,1,2), which share
				// the 1–3 diagonal.
				XtriIndices[i]  [j*6  ] = j*4;
				XtriIndices[i]  [j*6+1] = j*4+1;
				XtriIndices[i]  [j*6+2] = j*4+3;
				XtriIndices[i]  [j*6+3] = j*4+3;
				XtriIndices[i]  [j*6+4] = j*4+1;
				XtriIndices[i]  [j*6+5] = j*4+2;
			}
		}
		
		//Max Arrays
		MXnumQuads = X_QUADS_MIN+(X_STEPS-1)*X_QUADS_STEP;
		MXvertices = new Vector3[MXnumQuads*4];
		MXUVs = new Vector2[MXnumQuads*4];
		MXcolors = new Color[MXnumQuads*4];
		
		prevXSteps = 0;
		meshReset = true;
		b_vertices  = Xvertices[0];
		b_UVs       = XUVs[0];
		b_colors    = Xcolors[0];
		b_triIndices = XtriIndices[0];
	}
	
	public void EndDrawing(int qI) {
		quadIndex = qI;
		
		int xStep = 0;
		
		if (quadIndex>X_QUADS_MIN) {
			// Rounds the excess over X_QUADS_MIN up to whole steps: 300 quads gives (44+127)/128 =
			// 1, so a 384-quad bucket. Counts beyond the largest bucket are clamped, and the copy
			// then drops the extra quads.
			xStep = (quadIndex-X_QUADS_MIN+(X_QUADS_STEP-1))/X_QUADS_STEP;
			if (xStep>=X_STEPS) {
				xStep = X_STEPS-1;
			}
		}
		
		numTotalQuads = X_QUADS_MIN+xStep*X_QUADS_STEP;
		
		// Must come after numTotalQuads is set, since it blanks quads from quadIndex up to the end
		// of the bucket.
		ZeroOutQuads();
		
		//Copy float arrays into the correct buffer (+100ms)
		System.Array.Copy(MXvertices, Xvertices[xStep], numTotalQuads*4);
		System.Array.Copy(MXUVs,      XUVs[xStep],      numTotalQuads*4);
		System.Array.Copy(MXcolors,   Xcolors[xStep],   numTotalQuads*4);

		b_vertices  = Xvertices[xStep];
		b_UVs       = XUVs[xStep];
		b_colors    = Xcolors[xStep];
		b_triIndices = XtriIndices[xStep];
		
		if (prevXSteps != xStep) {
			meshReset = true;
		} else {
			meshReset = false;
		}
		
		prevXSteps = xStep;
	}
	
	public void EndDrawing2(int qI) {
		quadIndex = qI;
		
		int xStep = 0;
		
		if (quadIndex>X_QUADS_MIN) {
			xStep = (quadIndex-X_QUADS_MIN+(X_QUADS_STEP-1))/X_QUADS_STEP;
			if (xStep>=X_STEPS) {
				xStep = X_STEPS-1;
			}
		}
		
		numTotalQuads = X_QUADS_MIN+xStep*X_QUADS_STEP;
		
		ZeroOutQuads();
		
		if (prevXSteps != xStep) {
			meshReset = true;
			// Reallocating only on a bucket change keeps allocation out of frames whose quad count
			// stays within the same bucket.
			ResetAXArrays(xStep);
		} else {
			meshReset = false;
		}
		
		prevXSteps = xStep;
		//Copy float arrays into the correct buffer (+100ms)
		System.Array.Copy(MXvertices, AXvertices, numTotalQuads*4);
		System.Array.Copy(MXUVs,      AXUVs,      numTotalQuads*4);
		System.Array.Copy(MXcolors,   AXcolors,   numTotalQuads*4);

		b_vertices  = AXvertices;
		b_UVs       = AXUVs;
		b_colors    = AXcolors;
		b_triIndices = AXtriIndices;
	}
	
	public void ResetAXArrays(int quad_steps) {
		quad_steps = Mathf.Min(quad_steps, X_STEPS-1);
		
		AXnumQuads = X_QUADS_MIN+quad_steps*X_QUADS_STEP;
		AXvertices = new Vector3[AXnumQuads*4];
		AXUVs = new Vector2[AXnumQuads*4];
		AXcolors = new Color[AXnumQuads*4];
		AXtriIndices = new int[AXnumQuads*6];
		
		for (int j = 0; j < AXnumQuads; j ++) {
			AXtriIndices[j*6  ] = j*4;
			AXtriIndices[j*6+1] = j*4+1;
			AXtriIndices[j*6+2] = j*4+3;
			AXtriIndices[j*6+3] = j*4+3;
			AXtriIndices[j*6+4] = j*4+1;
			AXtriIndices[j*6+5] = j*4+2;
		}
	}
	
	/// <summary>
	/// Collapses every leftover quad in the bucket onto 0 in x and y, so it has no area and draws
	/// nothing; z is left unchanged. Without this, quads written in an earlier frame but not in
	/// this one would still show.
	/// </summary>
	public void ZeroOutQuads() {
		//Zero out quads
		int z;
		for (int i = quadIndex; i < numTotalQuads; i ++) {
			z = i*4;
			MXvertices[z  ].x = 0;
			MXvertices[z+1].x = 0;
			MXvertices[z+2].x = 0;
			MXvertices[z+3].x = 0;
			
			MXvertices[z  ].y = 0;
			MXvertices[z+1].y = 0;
			MXvertices[z+2].y = 0;
			MXvertices[z+3].y = 0;
		}
	}
	
	//Call Draw to actually draw the sucker
	public void DrawFinal() {

		if (meshReset) {
			// Clearing drops the old triangles, so a smaller vertex array can be assigned without
			// indices pointing past its end.
			mesh.Clear();
		}
		
		//Copy the mesh arrays (+200 ms)
		mesh.vertices = b_vertices;
		mesh.uv       = b_UVs;
		mesh.colors   = b_colors;
		
		// Within one bucket the indices never change, so they are uploaded only after a reset.
		if (meshReset) {
			mesh.triangles = b_triIndices;
		}
	}
}
