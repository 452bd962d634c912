using UnityEngine;

public class ChangeShaderByPlatform : MonoBehaviour
{
    Renderer render;
    // Start is called before the first frame update
    void Start()
    {
        render = gameObject.GetComponent<Renderer>();
        // The material is created but never assigned.
        Material mat = new Material(Shader.Find("Sprites/Diffuse Flash"));
    }
}
