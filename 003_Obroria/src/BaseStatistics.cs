using System;

namespace Obroria
{
    /// <summary>
    /// Базовый класс для статистических метрик и характеристик
    /// </summary>
    public abstract class BaseStatistics : IBaseStatistics
    {
        /// <summary>
        /// Количество
        /// </summary>
        public int Count { get; protected set; }
        /// <summary>
        /// Минимальное значение
        /// </summary>
        public double Min { get; protected set; }
        /// <summary>
        /// Максимальное значение
        /// </summary>
        public double Max { get; protected set; }
        /// <summary>
        /// Размах
        /// </summary>
        public double Range { get { return Max - Min; } }
        /// <summary>
        /// Сумма
        /// </summary>
        public double Sum { get; protected set; }
        /// <summary>
        /// Арифметическое среднее
        /// </summary>
        public double Mean { get; protected set; }
        /// <summary>
        /// Медиана
        /// </summary>
        public virtual double Median { get; protected set; }
        /// <summary>
        /// Дисперсия
        /// </summary>
        public virtual double Variance { get; protected set; }
        /// <summary>
        /// Среднеквадратическое отколонение
        /// </summary>
        public double StandardDeviation { get { return Math.Sqrt(Variance); } }
        /// <summary>
        /// Относительная величина среднеквадратического отколонения
        /// </summary>
        public double Noise { get { return StandardDeviation / Mean; } }
        /// <summary>
        /// Характеристика шума
        /// </summary>
        public double NoiseCharacteristic { get { return Math.Sqrt(Variance / Mean); } }
    }
}
