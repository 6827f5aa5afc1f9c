using UnityEngine;

public class QuantizedDragMovementFollower : MonoBehaviour
{
    private QuantizedDragMovementHandler handler;

    public void SetHandler(QuantizedDragMovementHandler handler)
    {
        if (this.handler != null)
            this.handler.OnPositionChanged -= Handler_OnPositionChanged;

        this.handler = handler;
        if (handler == null)
            return;

        handler.OnPositionChanged += Handler_OnPositionChanged;
        if (handler.GetKeyPositions() != null)
            transform.position = handler.GetAbsolutePosition();
    }

    void Handler_OnPositionChanged(object sender, QuantizedDragMovementHandler.OnPositionChangedEventArgs e)
    {
        transform.position = e.position;
    }

    void OnDestroy()
    {
        SetHandler(null);
    }
}
