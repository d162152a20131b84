;; Hatch patterns in metric units (MEASUREMENT 1), on the host's support path.
*SOLID, Solid fill
45, 0,0, 0,.125
*ANSI31, ANSI Iron, Brick, Stone masonry
45, 0,0, 0,3.175
