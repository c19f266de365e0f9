*EVZ_OAK_180,EvreZa oak plank 180 x 1800 mm, third stagger
;%UNITS=MM
;%EVREZA oak-plank 2026.2
0, 0,0, 0,180
90, 0,0, 180,600, 180,-360
