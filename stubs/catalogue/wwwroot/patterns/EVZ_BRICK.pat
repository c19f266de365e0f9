*EVZ_BRICK,EvreZa imperial brick 9 x 3 in, half bond
;%UNITS=INCH
;%EVREZA imperial-brick 1.0
0, 0,0, 0,3
90, 0,0, 3,4.5, 3,-3
