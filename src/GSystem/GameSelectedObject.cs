/*
 * Records a game object picked by a touch, with that touch's id, the selection point and
 * rectangle, and a moving flag.
 */
namespace GSystem
{
    class GameSelectedObject
    {
        public GameSelectedObject(GameObject pObject, GPoint selPos, GRect selRect, long touchId)
        {
            m_pObject = pObject;
            m_touchId = touchId;
            m_selPos = new GPoint(selPos);
            m_selRect = new GRect(selRect);
            // A new selection starts out as not moving.
            m_movingObject = false;
        }
        ~GameSelectedObject()
        {
        }
        public GPoint m_selPos;
        public GRect m_selRect;
        public bool m_movingObject;
        public GameObject m_pObject;
        public long m_touchId;
    }
}
