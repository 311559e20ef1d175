/*
 * Creates one GestureSystem on the first read of Instance and returns that same object on every
 * later read.
 */
using UnityEngine;
using GestureLib;

namespace GameCodeShared
{
    public static class GlobalGestureSystem
    {
        private static GestureSystem m_instance = null;

        public static GestureSystem Instance
        {
            get
            {
                if(m_instance == null)
                {
                    m_instance = new GestureSystem();
                }
                return m_instance;
            }
        }
    }
}
