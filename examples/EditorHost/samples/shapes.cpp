#define MAX_SHAPES 16

namespace geometry
{
    enum Kind { Circle, Square };

    struct Shape
    {
        Kind kind;
        float size;
    };

    float area(const Shape& shape)
    {
        float side = shape.size;
        return shape.kind == Circle ? 3.14f * side * side : side * side;
    }
}

int count_shapes(geometry::Shape* shapes)
{
    int total = MAX_SHAPES;
    return total;
}
