/*
 * Drives a page mesh's flip animation and its texture. Update smooths a flip value toward a target
 * and writes it to the Animator float named by FlipTime. SetActive toggles the page's UI object
 * and chooses, through a material property block, which render texture the renderer shows. When a
 * page is deactivated while showing the texture it was given, that texture's contents are copied
 * into a per-page temporary texture, so the page keeps its last image.
 */
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer), typeof(Animator))]
public class Page : MonoBehaviour {
    private SkinnedMeshRenderer _renderer;
    public SkinnedMeshRenderer Renderer => Util.GetCache(this, ref _renderer);

    private Animator _animator;

    public Animator Animator => Util.GetCache(this, ref _animator);

    /// <summary>
    /// The name of the Animator float parameter, not a time value.
    /// </summary>
    public string FlipTime;
    public RectTransform PageUIObject;

    [SerializeField]
    private RenderTexture _tempTexture;
    private RenderTexture _activeTexture;
    private MaterialPropertyBlock _block;

    public void SetActive(bool active) {
        PageUIObject.gameObject.SetActive(active);
    }

    public void SetActive(bool active, RenderTexture activeTexture) {
        SetActive(active);
        if (active) {
            _activeTexture = activeTexture;

        }
        else {
            // Copies only if the page is displaying this exact texture; otherwise it switches to
            // whatever _tempTexture already holds, which may be null.
            if (activeTexture == _activeTexture) {
                EnsureTemp(activeTexture);
                Graphics.CopyTexture(activeTexture, _tempTexture);
            }

            _activeTexture = _tempTexture;
        }
        UpdateTextureProp();
    }

    private void EnsureTemp(RenderTexture source) {
        if (_tempTexture == null) {
            _tempTexture = new RenderTexture(source);
            _tempTexture.Create();
        }

        // A size mismatch requires releasing the texture before its dimensions can change and it
        // is created again.
        if (_tempTexture.width != source.width || _tempTexture.height != source.height) {
            _tempTexture.Release();
            _tempTexture.width = source.width;
            _tempTexture.height = source.height;
            _tempTexture.Create();
        }
    }

    public void ClearTempTexture() {
        _tempTexture.Release();
        Destroy(_tempTexture);
        _tempTexture = null;
        _activeTexture = null;
        // Clearing the block drops the old texture, because UpdateTextureProp sets nothing while
        // _activeTexture is null.
        _block?.Clear();
        UpdateTextureProp();
    }

    public void UpdateTextureProp() {
        if (_block == null) {
            _block = new MaterialPropertyBlock();
        }

        // With no active texture, the block keeps whatever it already holds.
        if (_activeTexture != null) {
            _block.SetTexture("_Texture", _activeTexture);
        }

        Renderer.SetPropertyBlock(_block);
    }

    public float CurrentFlip => _currentFlip;

    private float _targetFlip, _flipSpeed;
    private float _currentFlip, _dampVelocity;

    public void SetTargetFlipTime(float flipTime, float flipSpeed) {
        _targetFlip = flipTime;
        _flipSpeed = flipSpeed;
    }

    public void SetTargetFlipTimeImmediate(float flipTime) {
        // Setting both values leaves Update nothing to animate, so the page jumps straight to this
        // flip value.
        _currentFlip = flipTime;
        _targetFlip = flipTime;
    }

    private void Update() {
        // _flipSpeed acts as the smoothing time, so larger values flip more slowly.
        _currentFlip = Mathf.SmoothDamp(_currentFlip, _targetFlip, ref _dampVelocity, _flipSpeed);
        Animator.SetFloat(FlipTime, _currentFlip);
    }
}
