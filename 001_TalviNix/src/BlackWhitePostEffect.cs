using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Blits the camera image through the shader, passing the greyscale amount as _Factor. At 0 the
	/// image is passed through unchanged, and at 1 it is fully grey.
	/// </summary>
	public class BlackWhitePostEffect : MonoBehaviour
	{
	    public Shader shader;
	    [Range(0, 1)]
	    public float greyscaleFactor = 1.0f;

	    private Material _mat;

	    private const string param_factor = "_Factor";


	    void OnEnable()
	    {
	        if (_mat == null && shader != null)
	        {
	            _mat = new Material(shader);
	        }
	    }

	    void OnDisable()
	    {
	        if (_mat != null)
	        {
	            // The material reference is not cleared after Destroy, so the null check in
	            // OnEnable sees it as destroyed and recreates it.
	            Destroy(_mat);
	        }
	    }

	    void OnRenderImage(RenderTexture source, RenderTexture destination)
	    {
	        if (_mat == null)
	        {
	            // With no shader the frame is copied as it is. Blit also handles a null
	            // destination, which means the screen.
	            Graphics.Blit(source, destination);
	            return;
	        }

	        _mat.SetFloat(param_factor, greyscaleFactor);
	        Graphics.Blit(source, destination, _mat);
	    }
	}
}
