using System.Collections.Generic;

/// <summary>
/// Running statistics of a stream of values: count, sum, minimum, maximum and average. With a
/// window size above zero only the most recent values count, e.g. a window of 100 keeps the last
/// 100; with zero every value since the last Reset counts. Without values all statistics are 0.
/// </summary>
public class UKMinMaxAvg
{
    private readonly int windowSize;
    private readonly Queue<float> window = new Queue<float>();
    private int count;
    private float sum;
    private float min;
    private float max;

    public UKMinMaxAvg(int windowSize)
    {
        this.windowSize = windowSize;
    }

    public void Add(float value)
    {
        if (windowSize > 0)
        {
            window.Enqueue(value);
            if (window.Count > windowSize)
            {
                window.Dequeue();
            }
            Recalculate();
            return;
        }
        if (count == 0)
        {
            min = value;
            max = value;
        }
        else
        {
            if (value < min)
            {
                min = value;
            }
            if (value > max)
            {
                max = value;
            }
        }
        count++;
        sum += value;
    }

    /// <summary>
    /// Forgets every value.
    /// </summary>
    public void Reset()
    {
        window.Clear();
        count = 0;
        sum = 0;
        min = 0;
        max = 0;
    }

    public int Count
    {
        get { return count; }
    }

    public float Sum
    {
        get { return sum; }
    }

    public float Min
    {
        get { return min; }
    }

    public float Max
    {
        get { return max; }
    }

    public float Avg
    {
        get { return count > 0 ? sum / count : 0f; }
    }

    private void Recalculate()
    {
        count = 0;
        sum = 0;
        foreach (var v in window)
        {
            if (count == 0 || v < min)
            {
                min = v;
            }
            if (count == 0 || v > max)
            {
                max = v;
            }
            sum += v;
            count++;
        }
    }

    public override string ToString()
    {
        return string.Format("min={0} max={1} avg={2} sum={3} count={4}", Min, Max, Avg, Sum, Count);
    }
}
