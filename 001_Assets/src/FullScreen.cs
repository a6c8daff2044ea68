using UnityEngine;

public class FullScreen : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        Resize();
    }

    // Update is called once per frame
    private void Update()
    {
        Resize();
    }

    /// <summary>
    /// Stretches the sprite to fill the main camera's orthographic view. Runs every frame so that
    /// resolution changes are followed.
    /// </summary>
    private void Resize()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr == null) return;

        Camera cam = Camera.main;

        // Center the object on the camera
        transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, transform.position.z);

        // Height of camera view at z=0 world plane
        float height = cam.orthographicSize * 2f;

        // Width on screen
        float width = (height / Screen.height) * Screen.width;

        // Get the sprite's actual size
        Vector3 objSize = sr.sprite.bounds.size;

        // Scale object so its width and height fit Screen (ignoring pixelPerUnit)
        Vector3 scale = Vector3.one;
        // X and Y are scaled separately, so the sprite's aspect ratio is not preserved.
        scale.x = width / objSize.x;
        scale.y = height / objSize.y;

        transform.localScale = scale;
    }
}
