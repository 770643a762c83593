// Native F-transform library f_transform, called by CALVITRO.FTransformDLLProxy (proxy.cs).
// Uniform triangular partition over sample indices 0..L-1: nodes x_k = k * h,
// A_k(x) = max(0, 1 - |x - x_k| / h). The names are C++ mangled, as the proxy's entry points expect.
#include <algorithm>
#include <cmath>
#include <vector>

static const int DONE = 0;
static const int INVALID_COMPONENTS_SIZE = 1;
static const int INVALID_ARGUMENTS = 2;
static const int INVALID_DATA_SIZE = 3;

static double membership(double x, int k, double h)
{
    double weight = 1.0 - std::fabs(x - k * h) / h;
    return weight > 0 ? weight : 0;
}

// The first and last sample index 0..size-1 inside the support of A_k.
static void support(int k, double h, int size, int& first, int& last)
{
    first = (int)std::max(0.0, std::ceil((k - 1) * h));
    last = (int)std::min(size - 1.0, std::floor((k + 1) * h));
}

int computeNumOfComponents(int size, int pointsPerBase)
{
    if (size < 1 || pointsPerBase < 1)
        return 0;
    return (size - 2 + pointsPerBase) / pointsPerBase + 1;
}

int directFTransform(double* data, int size, int pointsPerBase, double* components, int componentsSize)
{
    if (pointsPerBase < 1)
        return INVALID_ARGUMENTS;
    if (size < 1)
        return INVALID_DATA_SIZE;
    if (componentsSize != computeNumOfComponents(size, pointsPerBase))
        return INVALID_COMPONENTS_SIZE;

    for (int k = 0; k < componentsSize; k++)
    {
        int first, last;
        support(k, pointsPerBase, size, first, last);
        double sum = 0, weights = 0;
        for (int x = first; x <= last; x++)
        {
            double weight = membership(x, k, pointsPerBase);
            sum += weight * data[x];
            weights += weight;
        }
        components[k] = sum / weights;
    }
    return DONE;
}

double inverseFTransform(double* components, int count, int pointsPerBase, double x)
{
    double value = 0;
    if (pointsPerBase < 1)
        return value;
    // Only the two nodes around x have A_k(x) > 0.
    int node = (int)std::floor(x / pointsPerBase);
    for (int k = std::max(node, 0); k <= node + 1 && k < count; k++)
        value += membership(x, k, pointsPerBase) * components[k];
    return value;
}

// The partition of each axis of a 2D transform.
struct Layout2D
{
    int rows, cols, rowComponents, colComponents;
    double rowDistance, colDistance;

    // Calls visit(component index, data index, weight) for each sample in each component's support.
    template <typename Visit>
    void visitSupports(Visit visit) const
    {
        for (int k = 0; k < rowComponents; k++)
        {
            int firstRow, lastRow;
            support(k, rowDistance, rows, firstRow, lastRow);
            for (int l = 0; l < colComponents; l++)
            {
                int firstCol, lastCol;
                support(l, colDistance, cols, firstCol, lastCol);
                for (int r = firstRow; r <= lastRow; r++)
                    for (int c = firstCol; c <= lastCol; c++)
                        visit(k * colComponents + l, r * cols + c, membership(r, k, rowDistance) * membership(c, l, colDistance));
            }
        }
    }
};

// Checks the arguments of a 2D call and lays out the partition of each axis.
static int layout2D(int rows, int cols, int parts, int pointsPerBase, int dataSize, int componentsSize, Layout2D& layout)
{
    if (rows < 1 || cols < 1 || parts < 0 || (parts == 0 && pointsPerBase < 1))
        return INVALID_ARGUMENTS;
    if (dataSize != rows * cols)
        return INVALID_DATA_SIZE;

    layout.rows = rows;
    layout.cols = cols;
    if (parts > 0)
    {
        layout.rowComponents = layout.colComponents = parts + 1;
        layout.rowDistance = (rows - 1) / (double)parts;
        layout.colDistance = (cols - 1) / (double)parts;
    }
    else
    {
        layout.rowComponents = computeNumOfComponents(rows, pointsPerBase);
        layout.colComponents = computeNumOfComponents(cols, pointsPerBase);
        layout.rowDistance = layout.colDistance = pointsPerBase;
    }

    if (componentsSize != layout.rowComponents * layout.colComponents)
        return INVALID_COMPONENTS_SIZE;
    return DONE;
}

int directFTransform2D(double* data, double* components, int rows, int cols, int parts, int pointsPerBase, int dataSize, int componentsSize)
{
    Layout2D layout;
    int result = layout2D(rows, cols, parts, pointsPerBase, dataSize, componentsSize, layout);
    if (result != DONE)
        return result;

    std::vector<double> weights(componentsSize);
    std::fill(components, components + componentsSize, 0.0);
    layout.visitSupports([&](int component, int sample, double weight)
    {
        components[component] += weight * data[sample];
        weights[component] += weight;
    });
    for (int i = 0; i < componentsSize; i++)
        components[i] /= weights[i];
    return DONE;
}

int inverseFTransform2D(double* data, double* components, int rows, int cols, int parts, int pointsPerBase, int dataSize, int componentsSize)
{
    Layout2D layout;
    int result = layout2D(rows, cols, parts, pointsPerBase, dataSize, componentsSize, layout);
    if (result != DONE)
        return result;

    std::fill(data, data + dataSize, 0.0);
    layout.visitSupports([&](int component, int sample, double weight)
    {
        data[sample] += weight * components[component];
    });
    return DONE;
}

int imageFTFilter(double* data, int rows, int cols, int pointsPerBase)
{
    int componentsSize = computeNumOfComponents(rows, pointsPerBase) * computeNumOfComponents(cols, pointsPerBase);
    std::vector<double> components(componentsSize);
    int result = directFTransform2D(data, components.data(), rows, cols, 0, pointsPerBase, rows * cols, componentsSize);
    if (result != DONE)
        return result;
    return inverseFTransform2D(data, components.data(), rows, cols, 0, pointsPerBase, rows * cols, componentsSize);
}
