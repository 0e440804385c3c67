namespace TelmeVex.Math2D
{
    /// <summary>
    /// Линия в 2D
    /// </summary>
    public struct NxLine2D
    {
        /// <summary>
        /// Точка в линии
        /// </summary>
        public NxVector2F P0;
        /// <summary>
        /// Вектор нормали
        /// </summary>
        public NxVector2F Normal;

        /// <summary>
        /// Конструктор линии
        /// </summary>
        /// <param name="p0">Точка в линии</param>
        /// <param name="normal">Вектор нормали</param>
        public NxLine2D(NxVector2F p0, NxVector2F normal)
        {
            this.P0 = p0;
            // Normal is always stored with unit length, whatever length the caller passes.
            this.Normal = normal.Normalized;
        }

        /// <summary>
        /// Создать линию
        /// </summary>
        /// <param name="p0">Точка в линии</param>
        /// <param name="dir">Вектор направления</param>
        public static NxLine2D FromDir(NxVector2F p0, NxVector2F dir)
        {
            // The clockwise perpendicular of the direction serves as the normal.
            return new NxLine2D(p0, dir.NormalCW);
        }

        /// <summary>
        /// Проверить, содержит ли линия указанную точку
        /// </summary>
        public bool ContainsPoint(NxVector2F p)
        {
            NxVector2F dir = p - P0;
            // A point lies on the line exactly when its offset from P0 is perpendicular to the
            // normal.
            return dir.IsPerpendicularTo(Normal);
        }
    }
}
