# std2y.gnu: the two-axes plot template of i-Spec's gnuplot folder, part of the pgnuplot.exe stand-in (the program's own std2y.gnu is not here).
# Called as: call 'std2y.gnu' data title 'x1:x2' 'y1:y2' 'y3:y4' 'width, height' output.png
set terminal png size @ARG6
set output ARG7
set title ARG2
set xrange [@ARG3]
set yrange [@ARG4]
set y2range [@ARG5]
set y2tics
plot ARG1 with lines notitle
