*EVZ_OAK_120,EvreZa oak plank 120 x 1200 mm, third stagger
;%UNITS=MM
;%EVREZA oak-plank 2026.2
0, 0,0, 0,120
90, 0,0, 120,400, 120,-240
