/*
 * Returns moved or resized copies of a Rect with its size or a pivot point held fixed; the
 * caller's Rect is unchanged.
 */
using UnityEngine;

public static class RectExtensions
{
    public static Rect Clone(this Rect rect)
    {
        return new Rect(rect.x, rect.y, rect.width, rect.height);
    }
    
    public static Rect ReCenter(this Rect rect, Vector2 newCenter)
    {
        return new Rect(newCenter.x - rect.width * 0.5f, newCenter.y - rect.height * 0.5f, rect.width, rect.height);
    }
    
    public static Rect RePositionOnPivot(this Rect rect, Vector2 newPosition, Vector2 pivot)
    {
        return new Rect(newPosition.x - rect.width * pivot.x, newPosition.y - rect.height * pivot.y, rect.width, rect.height);
    }
    
    public static Rect Scale(this Rect rect, float scaleX, float scaleY, Vector2 pivot = default)
    {
        Rect newRect = new Rect(rect.x, rect.y, rect.width * scaleX, rect.height * scaleY);
        
        // Shifting by the pivot's share of the size change keeps the pivot point in place: (10,
        // 10, 20, 20) scaled 2 with pivot (0.5, 0.5) becomes (0, 0, 40, 40), centre still 20.
        newRect.x = rect.x - (pivot.x * (newRect.width - rect.width));
        newRect.y = rect.y - (pivot.y * (newRect.height - rect.height));
        
        return newRect;
    }
}
